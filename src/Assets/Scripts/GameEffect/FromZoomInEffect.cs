/*
 * On start, scales the object to 2.5 times its size on x and y. After 0.1 s it tweens back to
 * normal size over 0.4 s with an easeOutBack overshoot.
 */
using RalbeVex.Public;
using UnityEngine;
using System.Collections;

public class FromZoomInEffect : MonoBehaviour {
    void Start()
    {
        transform.localScale = new Vector3(2.5f, 2.5f, 1.0f);
        StartCoroutine(DoEffect());
    }

    private IEnumerator DoEffect()
    {
        yield return new WaitForSeconds(0.1f);
        AY_Tween.ScaleTo(gameObject,AY_Tween.Hash("x",1,"y",1,"time",0.4f,"easetype",AY_Tween.EaseType.easeOutBack));
    }
}
