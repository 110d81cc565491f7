/*
 * Links the animation names "enter" and "exit" to the sibling grid view's item enter and exit
 * animations. The names are compared without regard to case, and any other name does nothing.
 */
using SYVORIX;
using SYVORIX.UIFrame;
using UnityEngine;

[RequireComponent(typeof(AY_GridView))]
public class GridViewEffect : MonoBehaviour,IAY_AnimClip
{
    public void Play(string animName)
    {
        AY_GridView gridview = GetComponent<AY_GridView>();
        if(gridview!=null)
        {
            if(animName.ToLower()=="enter")
            {
                gridview.PlayItemsEnterAnim();
            }
            else if(animName.ToLower() == "exit")
            {
                gridview.PlayItemsExitAnim();
            }
        }
    }
}
