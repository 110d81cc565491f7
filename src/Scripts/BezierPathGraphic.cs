/*
 * Draws a dotted line from a pressed button to the pointer, and a second line that follows a
 * tutorial hand, as pools of Image dots placed along BezierPath samples. OnBtnClick appends the
 * button position as a vertex, starting a new path if no line is shown. Each frame, Update keeps
 * the pointer, in root-canvas local space, as the last vertex, rebuilds the path and calls
 * UpdateTrack to move, show or hide dots. OnBtnOut fades the dots and clears the path once the
 * fade time has passed. Start must run before OnBtnClick because it creates path.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class BezierPathGraphic : MonoBehaviour {
  [SerializeField] private Sprite m_AnchorSprite;
  [SerializeField] private Sprite m_CtrlSprite;
  [SerializeField] private Sprite m_TrackSprite;
  [SerializeField] private Sprite m_ErrorSprite;
  [SerializeField] private RectTransform m_TrackContainer;
  [SerializeField] private RectTransform m_TutorialContainer;
  [SerializeField] private Vector2[] m_Points = new Vector2[0];
  /// <summary>
  /// Dots whose position lies farther than this from the container origin are hidden or never
  /// created.
  /// </summary>
  [SerializeField] private int m_PointdDistanceMax = 325;
  [SerializeField] private int m_PointDistance = 20;
  [SerializeField] private float m_PointAlphaMin = 0.3f;
  [SerializeField] private float m_PointScaleMin = 0.5f;
  [SerializeField] private float m_PointBackDisableTime = 0.3f;
  [SerializeField] private float m_PointColorDisableTime = 0.3f;
  private List<List<Vector2>> trackList = new List<List<Vector2>>();
  private List<Image> lineImage = new List<Image>();
  private Canvas _rootCanvas;
  private BezierPath path;
  private bool isShowLine;
  private Canvas rootCanvas {
    get {
      if (_rootCanvas == null)
        _rootCanvas = GetComponentInParent<Canvas>();

      return _rootCanvas;
    }
  }

  private Vector3 curBtnPos = Vector3.zero;

  void Start() {
    path = new BezierPath();
    path.Init(1000, 0.8f);
  }
  public void OnBtnClick(Vector3 btnPos) {
    if (!isShowLine) {
      // Clearing on a fresh press stops a pending PointShowCtr from clearing the new path later,
      // and kills running fades on dots that will be reused.
      StopAllCoroutines();
      for (int i = 0; i < lineImage.Count; i++) {
        lineImage[i].DOKill();
      }
      path.RemoveVertexAll();
    }
    curBtnPos = btnPos;
    isShowLine = true;
    path.AddVertex(btnPos);
    path.Update();
    UpdateTrack();
  }

  public void OnBtnOut(bool isRight = true) {
    isShowLine = false;
    StartCoroutine(PointShowCtr(isRight));
  }

  IEnumerator PointShowCtr(bool isRight = true) {
    for (int i = lineImage.Count - 1; i >= 0; --i) {
      if (!isRight) {
        lineImage[i].sprite = m_ErrorSprite;
      }
      lineImage[i].DOFade(0f, m_PointColorDisableTime);
    }
    yield return new WaitForSeconds(m_PointColorDisableTime);

    // Dot colours are not restored here; UpdateTrack sets every dot's alpha again when it next
    // places dots.
    curBtnPos = Vector3.zero;
    isShowLine = false;
    path.RemoveVertexAll();
    trackList.Clear();
  }

  void UpdateTrack() {
    trackList.Clear();
    if (path.curveCount > 0) {
      for (int i = 0; i < path.curveCount; i++) {
        trackList.Add(new List<Vector2>());
      }
      path.CalculateTrack(ref trackList, m_PointDistance);
      int shapeId = 0;
      int num = 0;
      foreach (var shapePoint in trackList) {
        shapeId++;
        // shapeId is counted before the test, so only the last three curves are placed (all of
        // them when there are three or fewer). num still counts the skipped points, so each placed
        // dot uses the pool index of its position in the whole track, and dots of earlier curves
        // keep their last state.
        if (shapeId < trackList.Count - 2) {
          num += shapePoint.Count;
          continue;
        }
        foreach (var point in shapePoint) {
          // The pool grows only when a point needs a dot beyond it; AddTestPoint skips points past
          // m_PointdDistanceMax, but num still advances.
          if (num >= lineImage.Count) {
            AddTestPoint(point, 3);
          } else {
            lineImage[num].transform.localPosition = point;
            if (point.magnitude <= m_PointdDistanceMax) {
              lineImage[num].gameObject.SetActive(true);
              lineImage[num].sprite = m_TrackSprite;
            } else {
              lineImage[num].gameObject.SetActive(false);
            }
          }
          ++num;
        }
      }

      for (int i = num; i < lineImage.Count; i++) {
        lineImage[i].gameObject.SetActive(false);
      }

      for (int i = 0; i < lineImage.Count; i++) {
        // Alpha ramps from m_PointAlphaMin on the first dot to 1 on the last: with 5 dots and a
        // minimum of 0.3, dot 2 gets 0.3 + 2/4 × 0.7 = 0.65. Max(1, …) keeps a single dot from
        // dividing by zero.
        float alpha = m_PointAlphaMin + (float)i / (float)Mathf.Max(1, lineImage.Count - 1) * (1f - m_PointAlphaMin);
        if (alpha < 0) alpha = 0f;
        lineImage[i].color = new Color(1f, 1f, 1f, alpha);
      }
    }
  }

  void Update() {
    if (isShowLine && path.vertexCount > 0) {
      Vector2 localPoint;
      RectTransformUtility.ScreenPointToLocalPointInRectangle(rootCanvas.transform as RectTransform, Input.mousePosition, rootCanvas.worldCamera, out localPoint);
      if (path.vertexCount < 2) {
        path.AddVertex(localPoint);
      } else {
        // Each click appends its button after the pointer vertex, and these two replacements swap
        // them back: [b1, pointer, b2] becomes [b1, b2, pointer], so the pointer always stays
        // last.
        path.ReplaceVertex(path.vertexCount - 2, curBtnPos);
        path.ReplaceVertex(path.vertexCount - 1, localPoint);
      }
      path.Update();
      UpdateTrack();
    }
    // The tutorial line works the same way but follows tutorialHand's local position instead of
    // the pointer.
    if (isShowTutoLine && tutorialPath.vertexCount > 0) {
      if (tutorialPath.vertexCount < 2) {
        tutorialPath.AddVertex(tutorialHand.transform.localPosition);
      } else {
        tutorialPath.ReplaceVertex(tutorialPath.vertexCount - 2, tutoCurPos);
        tutorialPath.ReplaceVertex(tutorialPath.vertexCount - 1, tutorialHand.transform.localPosition);
      }
      tutorialPath.Update();
      UpdateTutorialTrack();
    }
  }

  void ClearTrack() {
    List<GameObject> removes = new List<GameObject>();
    for (int i = 0; i < m_TrackContainer.childCount; ++i) {
      removes.Add(m_TrackContainer.GetChild(i).gameObject);
    }
    while (removes.Count > 0) {
      GameObject obj = removes[0];
      removes.RemoveAt(0);
      // Deactivating first hides each dot at once, since Destroy only removes the object at the
      // end of the frame.
      obj.SetActive(false);
      GameObject.DestroyObject(obj);
    }
    lineImage.Clear();
  }

  void AddTestPoint(Vector2 v, int type = 3, bool isTutorial = false) {
    if (v.magnitude <= m_PointdDistanceMax) {
      GameObject obj = new GameObject("pt");

      if (isTutorial) {
        obj.transform.parent = m_TutorialContainer;
      } else {

        obj.transform.parent = m_TrackContainer;
      }
      // Parenting keeps the world transform, so scale and local position are set after it.
      obj.transform.localScale = Vector3.one;
      obj.transform.localPosition = v;

      Image img = obj.AddComponent<Image>();
      // type 1 uses m_AnchorSprite, 2 uses m_CtrlSprite and any other value uses m_TrackSprite; a
      // missing sprite leaves the new Image without one.
      if (type == 1) {
        if (m_AnchorSprite != null) {
          img.sprite = m_AnchorSprite;
        }
      } else if (type == 2) {
        if (m_CtrlSprite != null) {
          img.sprite = m_CtrlSprite;
        }
      } else {
        if (m_TrackSprite != null) {
          img.sprite = m_TrackSprite;
        }
      }
      img.raycastTarget = false;
      img.SetNativeSize();
      img.color = new Color(1f, 1f, 1f, 1f);
      if (isTutorial) {
        lineTutoImage.Add(img);
      } else {
        lineImage.Add(img);
      }
    }
  }

  BezierPath tutorialPath;
  GameObject tutorialHand;
  Vector3 tutoCurPos;
  bool isShowTutoLine;
  /// <summary>
  /// Creates tutorialPath on first use, so RemoveTutorialLine must not run before this.
  /// </summary>
  public void AddTutorialLine(Vector3 position, GameObject tutoHand) {
    if (tutorialPath == null) {
      tutorialPath = new BezierPath();
      tutorialPath.Init(1000, 0.8f);
    }
    tutorialHand = tutoHand;
    tutoCurPos = position;
    isShowTutoLine = true;
    tutorialPath.AddVertex(position);
    tutorialPath.Update();
    UpdateTutorialTrack();
  }

  public void RemoveTutorialLine() {
    isShowTutoLine = false;
    tutoCurPos = Vector3.zero;
    // Unlike OnBtnOut, dots are hidden immediately with no fade.
    for (int j = 0; j < lineTutoImage.Count; j++) {
      lineTutoImage[j].gameObject.SetActive(false);
    }
    tutorialPath.RemoveVertexAll();
    trackTutoList.Clear();

  }

  List<List<Vector2>> trackTutoList = new List<List<Vector2>>();
  List<Image> lineTutoImage = new List<Image>();

  void UpdateTutorialTrack() {
    trackTutoList.Clear();
    if (tutorialPath.curveCount > 0) {
      for (int i = 0; i < tutorialPath.curveCount; i++) {
        trackTutoList.Add(new List<Vector2>());
      }
      tutorialPath.CalculateTrack(ref trackTutoList, m_PointDistance);
      int num = 0;
      // Unlike UpdateTrack, this places dots on every curve of the tutorial path.
      foreach (var shapePoint in trackTutoList) {
        foreach (var point in shapePoint) {
          if (num >= lineTutoImage.Count) {
            AddTestPoint(point, 3, true);
          } else {
            lineTutoImage[num].transform.localPosition = point;
            if (point.magnitude <= m_PointdDistanceMax) {
              lineTutoImage[num].gameObject.SetActive(true);
              if (m_TrackSprite != null) {
                lineTutoImage[num].sprite = m_TrackSprite;
              }
            } else {
              lineTutoImage[num].gameObject.SetActive(false);
            }
          }
          ++num;
        }
      }
      for (int i = num; i < lineTutoImage.Count; i++) {
        lineTutoImage[i].gameObject.SetActive(false);
      }

      for (int i = 0; i < lineTutoImage.Count; i++) {
        float alpha = m_PointAlphaMin + (float)i / (float)Mathf.Max(1, lineTutoImage.Count - 1) * (1f - m_PointAlphaMin);
        if (alpha < 0) alpha = 0f;
        lineTutoImage[i].color = new Color(1f, 1f, 1f, alpha);
      }
    }
  }

}
