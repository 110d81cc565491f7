/*
 * Describes a rectangle, given by a center anchor and a size, split into xCount by yCount cells.
 * It turns a cell index or a named corner into a position through MathUtils2D.AnchorConvert. Cell
 * indices first become normalized anchors in GetCellAnchor, so both counts must be non-zero.
 */
using System;
using UnityEngine;

[Serializable]
public class Grid2D : MonoBehaviour {
  [SerializeField] Vector2 _centerAnchor;
  [SerializeField] Vector2 _size;
  [SerializeField] int _xCount = 1;
  [SerializeField] int _yCount = 1;

  Grid2D() { }

  public void SetGrid2D(int x, int y) {
    _xCount = x;
    _yCount = y;
  }

  public void SetGrid2D(Vector2 centerAnchor, Vector2 size, int x, int y) {
    _centerAnchor = centerAnchor;
    _size = size;
    _xCount = x;
    _yCount = y;
  }

  #region Getter
  public Vector2 centerAnchor {
    get { return _centerAnchor; }
    set { _centerAnchor = value; }
  }

  public Vector2 size {
    get { return _size; }
    set { _size = value; }
  }

  public int xCount {
    get { return _xCount; }
    set { _xCount = value; }
  }
  float xIntervalAnchor {
    get { return 1f / _xCount; }
  }

  public int yCount {
    get { return _yCount; }
    set { _yCount = value; }
  }
  private float yIntervalAnchor {
    get { return 1f / _yCount; }
  }

  /// <summary>
  /// Example: size (300, 200) with 3 by 2 cells gives (100, 100).
  /// </summary>
  public Vector2 cellSize {
    get { return new Vector2(_size.x / _xCount, _size.y / _yCount); }
  }

  public Vector2 downleft {
    get { return GetCornerPosition(Position2D.DownLeft); }
  }

  public Vector2 downright {
    get { return GetCornerPosition(Position2D.DownRight); }
  }

  public Vector2 upleft {
    get { return GetCornerPosition(Position2D.UpLeft); }
  }

  public Vector2 upright {
    get { return GetCornerPosition(Position2D.UpRight); }
  }
  #endregion

  #region function
  public Vector2 GetCellPositon(int xID, int yID) {
    Vector2 cellAnchor = GetCellAnchor(xID, yID);
    return MathUtils2D.AnchorConvert(size, centerAnchor, cellAnchor);
  }

  public Vector2 GetCornerPosition(Position2D target) {
    return MathUtils2D.AnchorConvert(size, centerAnchor, target);
  }

  /// <summary>
  /// Anchor of the cell's center as a fraction of the grid: with xCount 4, xID 1 gives 1/4 × 1.5 =
  /// 0.375.
  /// </summary>
  Vector2 GetCellAnchor(int xID, int yID) {
    return new Vector2(xIntervalAnchor * (xID + 0.5f), yIntervalAnchor * (yID + 0.5f));
  }
  #endregion
}
