/*
 * A paged scroll view that snaps its content to a page when the pointer is released. Init, run
 * from Awake, reads each page's centre from the page markers and shows page 0. A press turns off
 * the content's spring and starts a drag. A release picks a page, updates the page dots and the
 * localized title and body text, and points the spring at that page's centre. onCurIndexChange
 * fires on every release, even when the page stays the same.
 */
using RalbeVex.Public;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class P_ScrollCenterOnItem : ScrollRect,IPointerDownHandler, IPointerUpHandler
{

    private float[] CenterPosition;
    private float Modify;
    private SpringPosition ContentSpring;
    private int CurIndex;
    private PageIconsAndText Icons;
    private Sprite pageIconG;
    private Sprite pageIconW;
    public UnityEvent onCurIndexChange=new UnityEvent();

    protected override void Awake()
    {
        base.Awake();

        Init();
    }

    public void Init()
    {

        movementType = MovementType.Clamped;
        // The distance to the current page is divided by this value, so staying put scores about
        // 33 times farther away and a short drag is enough to change page.
        Modify = 0.03f;
        // Zero deceleration stops the content as soon as the drag ends, so the spring does all the
        // movement.
        decelerationRate = 0;
        ContentSpring = content.GetComponent<SpringPosition>();

        Icons = GetComponent<PageIconsAndText>();

        pageIconG = Icons.PageIconOff;
        pageIconW = Icons.PageIconOn;

        GetCenterInfo();
        ScrollReset();
    }

    public void ScrollReset()
    {
        content.localPosition = new Vector3(CenterPosition[0], content.localPosition.y);
        CurIndex = 0;
        Icons.PageIcon[0].sprite = pageIconW;

        for (int i = 1; i < Icons.PageIcon.Length; i++)
        {
            Icons.PageIcon[i].sprite = pageIconG;
        }

        if (Icons.Title != null)
        {
            // Text keys are TextTpye plus A or B and the 1-based page number.
            Icons.Title.text = AY_Localization.GetText(Icons.TextTpye + "A1");
        }
        if (Icons.Contenet != null)
        {
            Icons.Contenet.text = AY_Localization.GetText(Icons.TextTpye + "B1");
        }
    }

    public void GetCenterInfo()
    {
        P_ScrollCenterItemInfo[] infos = GetComponentsInChildren<P_ScrollCenterItemInfo>();
        CenterPosition = new float[infos.Length];
        for (int i = 0; i < infos.Length; i++)
        {
            // Each marker writes to the slot of its own Index, so the markers must be named 0 to
            // n-1.
            CenterPosition[infos[i].Index] = infos[i].CenterX;
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // The spring is turned off so it does not pull against the drag.
        ContentSpring.enabled = false;
        OnBeginDrag(eventData);
    }


    public void OnPointerUp(PointerEventData eventData)
    {
        OnEndDrag(eventData);
        int i = -1;
        float distance = -1;

        // Example with pages at 0, -600 and -1200, while on page 1. Released at -610, page 1
        // scores 10/0.03, about 333, against 590 for page 2, so the view stays. Released at -630,
        // page 1 scores 1000 against 570, so page 2 wins.
        for (int j = 0; j < CenterPosition.Length; j++)
        {
            if (distance < 0)
            {
                distance = Mathf.Abs(CenterPosition[j] - content.localPosition.x);
                if (j == CurIndex)
                {
                    distance /= Modify;
                }
                i = 0;
            }
            else
            {
                float newDistance = Mathf.Abs(CenterPosition[j] - content.localPosition.x);
                if (j == CurIndex)
                {
                    newDistance /= Modify;
                }
                if (distance > newDistance)
                {
                    distance = newDistance;
                    i = j;
                }
            }
        }
        DoChange(i);
    }

    public void DoChange(int index)
    {
        ChangePagePointAndInfo(CurIndex, index);
        CurIndex = index;
        ContentSpring.target = new Vector3(CenterPosition[index], ContentSpring.target.y);
        ContentSpring.enabled = true;
        onCurIndexChange.Invoke();
    }

    public int GetCurrIndex()
    {
        return CurIndex;
    }

    public int GetItemCount()
    {
        // The count comes from the page dots, not from the page markers.
        return Icons.PageIcon.Length;
    }

    void ChangePagePointAndInfo(int curP, int newP)
    {
        if (curP != newP)
        {
            Icons.PageIcon[curP].sprite = pageIconG;
            Icons.PageIcon[newP].sprite = pageIconW;
            if (Icons.Title != null)
            {
                Icons.Title.text = AY_Localization.GetText(Icons.TextTpye + "A" + (newP + 1));

            }
            if (Icons.Contenet != null)
            {
                Icons.Contenet.text = AY_Localization.GetText(Icons.TextTpye + "B" + (newP + 1));
            }
        }
    }
}
