/*
 * Builds a chain of cubic Bézier curves through an ordered list of 2D vertices, one curve per
 * neighbouring pair, and samples points along it at a fixed spacing. Vertex edits only touch
 * m_Vertexes. The curves, their per-sample chord lengths and the total length are rebuilt only
 * when Update or RemoveVertexAll runs CalculateCurves. CalculateTrack then walks that total length
 * in steps, finds the curve holding each step and evaluates it at a parameter derived from the
 * remaining distance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BezierPath {
  public class BezierCurve {
    public float length = 0;
    /// <summary>
    /// Chord lengths between samples: entry 0 stays 0 and entry j runs from the previous sample to
    /// t = (j+1)/n. With n = 4 they cover p0 to t=0.5, then to 0.75, then to 1.
    /// </summary>
    public float[] lengths;

    public Vector2 p0 = Vector2.zero;
    public Vector2 p1 = Vector2.zero;
    public Vector2 c0 = Vector2.zero;
    public Vector2 c1 = Vector2.zero;

    public BezierCurve(Vector2 p0, Vector2 p1, Vector2 c0, Vector2 c1) {
      this.p0 = p0;
      this.p1 = p1;
      this.c0 = c0;
      this.c1 = c1;
    }
  }

  private float m_Length;
  public float length {
    get { return m_Length; }
  }

  private List<BezierCurve> m_Curves;
  public List<BezierCurve> curves {
    get { return m_Curves; }
  }
  public int curveCount {
    get { return m_Curves.Count; }
  }

  private List<Vector2> m_Vertexes = new List<Vector2>();
  public int vertexCount {
    get { return m_Vertexes.Count; }
  }

  /// <summary>
  /// Sizes each lengths array, so it must be at least 1 because lengths[0] is always written.
  /// </summary>
  private int segCountOfCurve = 200;
  private float smoothRatio = 1f;

  private void CalculateCurves() {
    m_Length = 0;
    m_Curves = new List<BezierCurve>();
    if (m_Vertexes.Count < 2) {
      return;
    }

    for (int i = 0; i < m_Vertexes.Count - 1; i++) {
      Vector2 p0 = m_Vertexes[i];
      Vector2 p1 = m_Vertexes[i + 1];
      // A missing neighbour at either end becomes the endpoint itself, and the checks below put
      // the outer control point on that endpoint, so two vertices give a straight segment.
      Vector2 prev = i > 0 ? m_Vertexes[i - 1] : m_Vertexes[0];
      Vector2 next = i < m_Vertexes.Count - 2 ? m_Vertexes[i + 2] : m_Vertexes[m_Vertexes.Count - 1];

      Vector2[] c = CalculateControlPoint(prev, p0, p1, next, smoothRatio);
      if (i == 0) {
        c[0] = prev;
      }
      if (i >= m_Vertexes.Count - 2) {
        c[1] = next;
      }
      m_Curves.Add(new BezierCurve(p0, p1, c[0], c[1]));
    }
    for (int i = 0; i < m_Curves.Count; i++) {
      BezierCurve curve = m_Curves[i];
      curve.lengths = new float[segCountOfCurve];
      curve.lengths[0] = 0;
      Vector2 prePos = curve.p0;
      for (int j = 0; j < segCountOfCurve; j++) {
        if (j > 0) {
          Vector3 pos = CalculateBezier(curve.p0, curve.p1, curve.c0, curve.c1, (float)(j + 1) / segCountOfCurve);
          curve.lengths[j] = Mathf.Sqrt((pos.x - prePos.x) * (pos.x - prePos.x) + (pos.y - prePos.y) * (pos.y - prePos.y));
          curve.length += curve.lengths[j];
          prePos = pos;
        }
      }
      m_Length += curve.length;
    }
  }
  /// <summary>
  /// Adds up lengths until the running sum reaches dist and returns (i+1)/n. With n = 4, lengths 0,
  /// 3, 2, 2 and dist 4, the sums are 0, 3, 5, so t = 0.75. A dist past the curve's total returns
  /// 0.
  /// </summary>
  private float GetCurveT(BezierCurve segment, float dist) {
    if (dist <= 0) {
      return 0;
    }
    float t = 0;
    float lengthSum = 0;
    for (int i = 0; i < segment.lengths.Length; i++) {
      lengthSum += segment.lengths[i];
      if (lengthSum >= dist) {
        t = (float)(i + 1) / segment.lengths.Length;
        break;
      }
    }
    return t;
  }

  public void Init(int segOfCurve = 200, float smoothRatio = 1.0f) {
    segCountOfCurve = segOfCurve;
    this.smoothRatio = smoothRatio;
  }

  /// <summary>
  /// Needs an earlier Update that built curves, since it reads m_Curves[0], and one list per curve
  /// in trackPoints. With curve lengths 30 and 25 and dist 10 it places floor(55/10) = 5 points: at
  /// 0, 10 and 20 on curve 0, then, after the while loop advances, at local distances 0 and 10 on
  /// curve 1.
  /// </summary>
  public void CalculateTrack(ref List<List<Vector2>> trackPoints, float dist = 10, bool equidist = true) {
    int curveIndex = 0;
    int segCount = Mathf.FloorToInt(m_Length / dist);
    float preLength = 0;
    float curLength = m_Curves[0].length;
    for (int i = 0; i < segCount; i++) {
      float globalDist = dist * i;
      while (globalDist >= curLength) {
        preLength += m_Curves[curveIndex].length;
        curveIndex++;
        curLength += m_Curves[curveIndex].length;
      }
      float t = 0;
      if (equidist) {
        t = GetCurveT(m_Curves[curveIndex], globalDist - preLength);
      } else {
        t = (globalDist - preLength) / m_Curves[curveIndex].length;
      }
      BezierCurve curve = m_Curves[curveIndex];
      Vector2 pos = CalculateBezier(curve.p0, curve.p1, curve.c0, curve.c1, t);
      trackPoints[curveIndex].Add(pos);
    }
  }

  public void AddVertex(Vector2 v) {
    m_Vertexes.Add(v);
  }

  public void AddVertex(int idx, Vector2 v) {
    m_Vertexes.Insert(idx, v);
  }

  public void ReplaceVertex(int idx, Vector2 v) {
    m_Vertexes[idx] = v;
  }

  public void RemoveVertex(Vector2 v) {
    m_Vertexes.Remove(v);
  }

  public void RemoveVertex(int idx) {
    m_Vertexes.RemoveAt(idx);
  }

  public void RemoveVertexAll() {
    m_Vertexes.Clear();
    CalculateCurves();
  }

  public void Update() {
    CalculateCurves();
  }

  /// <summary>
  /// Each control point is the inner vertex moved by smoothRatio times the offset from the
  /// length-weighted point between edge midpoints to the middle edge's midpoint. For vertices
  /// (0,0), (2,0), (4,0), (6,0) with smoothRatio 1 this gives c0 = c1 = (3,0), while smoothRatio 0
  /// puts them on v1 and v2.
  /// </summary>
  public static Vector2[] CalculateControlPoint(Vector2 v0, Vector2 v1, Vector2 v2, Vector2 v3, float smoothRatio = 1f) {
    float xc1 = (v0.x + v1.x) / 2.0f;
    float yc1 = (v0.y + v1.y) / 2.0f;
    float xc2 = (v1.x + v2.x) / 2.0f;
    float yc2 = (v1.y + v2.y) / 2.0f;
    float xc3 = (v2.x + v3.x) / 2.0f;
    float yc3 = (v2.y + v3.y) / 2.0f;

    float len1 = Mathf.Sqrt((v1.x - v0.x) * (v1.x - v0.x) + (v1.y - v0.y) * (v1.y - v0.y));
    float len2 = Mathf.Sqrt((v2.x - v1.x) * (v2.x - v1.x) + (v2.y - v1.y) * (v2.y - v1.y));
    float len3 = Mathf.Sqrt((v3.x - v2.x) * (v3.x - v2.x) + (v3.y - v2.y) * (v3.y - v2.y));

    float k1 = len1 / (len1 + len2);
    float k2 = len2 / (len2 + len3);

    float xm1 = xc1 + (xc2 - xc1) * k1;
    float ym1 = yc1 + (yc2 - yc1) * k1;

    float xm2 = xc2 + (xc3 - xc2) * k2;
    float ym2 = yc2 + (yc3 - yc2) * k2;

    Vector2 c0 = new Vector2(
      xm1 + (xc2 - xm1) * smoothRatio + v1.x - xm1,
      ym1 + (yc2 - ym1) * smoothRatio + v1.y - ym1
    );
    Vector2 c1 = new Vector2(
      xm2 + (xc2 - xm2) * smoothRatio + v2.x - xm2,
      ym2 + (yc2 - ym2) * smoothRatio + v2.y - ym2
    );
    return new Vector2[] { c0, c1 };
  }

  public static Vector3 CalculateBezier(Vector3 p0, Vector3 p1, Vector3 cp0, Vector3 cp1, float t) {
    float r = 1 - t;
    return r * r * r * p0 + 3 * r * r * t * cp0 + 3 * r * t * t * cp1 + t * t * t * p1;
  }
  public static Vector2 CalculateBezier(Vector3 p0, Vector3 p1, Vector3 cp0, float t) {
    float r = 1 - t;
    return r * r * p0 + 2 * r * t * cp0 + t * t * p1;
  }
}
