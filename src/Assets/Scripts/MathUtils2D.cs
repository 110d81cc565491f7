/*
 * Converts anchors, given as fractions of a box's size, into offsets from another anchor point of
 * the same box.
 */
using UnityEngine;

public enum Position2D {
  DownLeft,
  DownRight,
  UpLeft,
  UpRight
}

public static class MathUtils2D {
  // position of targetAnchor (0..1 inside a box of size) relative to the point at centerAnchor
  public static Vector2 AnchorConvert(Vector2 size, Vector2 centerAnchor, Vector2 targetAnchor) {
    // E.g. a 200x100 box, centerAnchor (0.5,0.5) and targetAnchor (1,0) give (100,-50).
    return new Vector2((targetAnchor.x - centerAnchor.x) * size.x, (targetAnchor.y - centerAnchor.y) * size.y);
  }

  public static Vector2 AnchorConvert(Vector2 size, Vector2 centerAnchor, Position2D target) {
    // Corners map to 0 or 1 on each axis: DownLeft (0,0), DownRight (1,0), UpLeft (0,1), UpRight
    // (1,1).
    float x = (target == Position2D.DownRight || target == Position2D.UpRight) ? 1f : 0f;
    float y = (target == Position2D.UpLeft || target == Position2D.UpRight) ? 1f : 0f;
    return AnchorConvert(size, centerAnchor, new Vector2(x, y));
  }
}
