/*
 * Reveals the children of this transform one at a time in random order, fading each one in and
 * then moving it around without end. Init puts the children in a list and gives each one a
 * transparent CanvasGroup. StartEffect runs a coroutine that takes items from that list until it
 * is empty, so Init must run before each full reveal. StopEffect fades every child back out.
 */
using RalbeVex.Public;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BubbleEffect:ISimpleEffect
{
    private int count;
    private List<GameObject> bubbles;

    public override void Init()
    {
        bubbles = new List<GameObject>();
        count = transform.childCount;
        for(int i=0;i<count;i++)
        {
            GameObject go = transform.GetChild(i).gameObject;
            bubbles.Add(go);
            CanvasGroup cg = go.AddComponent<CanvasGroup>();
            cg.alpha = 0.0f;
        }
    }

    void DoEffect(float dur = 0.3f,float perTime = 0.2f)
    {
        if (!gameObject.activeSelf)
        {
            return;
        }
        StartCoroutine(Effect(dur,perTime));
    }
    IEnumerator Effect(float dur,float perTime) {

        // Spreads the reveals evenly over dur. For example, 0.3 s with 5 children gives 0.06 s
        // between picks. With no children the loop never runs.
        float interval = dur / count;
        while (bubbles.Count>0) {
            // An int Range excludes its upper bound, so the index always stays inside the list.
            // Removing the pick stops it from being revealed twice.
            GameObject go = bubbles[UnityEngine.Random.Range(0, bubbles.Count)];
            LoopRandomMove(go);
            AY_Tween.UGUIFadeTo(go, AY_Tween.Hash("alpha", 1, "time", perTime));
            bubbles.Remove(go);
            yield return new WaitForSeconds(interval);
        }
    }

    private void LoopRandomMove(GameObject go)
    {
        // Each move goes up to 270 units either way on both axes over 2 s. The completion callback
        // names this method again with the same object, so every finished move starts the next
        // one.
        AY_Tween.MoveTo(go, AY_Tween.Hash("x",go.transform.localPosition.x+ UnityEngine.Random.Range(-270f,270f),"y",go.transform.localPosition.y + UnityEngine.Random.Range(-270f,270f)
            , "isLocal", true,"time",2.0f,"easetype",AY_Tween.EaseType.linear
            , "oncompletetarget", gameObject,"oncomplete","LoopRandomMove","oncompleteparams",go));
    }

    public override void StartEffect()
    {
        DoEffect();
    }

    public override void StopEffect()
    {
        count = transform.childCount;
        for (int i = 0; i < count; i++)
        {
            GameObject go = transform.GetChild(i).gameObject;
            AY_Tween.UGUIFadeTo(go, AY_Tween.Hash("alpha", 0, "time", 0.1f));
        }
    }
}
