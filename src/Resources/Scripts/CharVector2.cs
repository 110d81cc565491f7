/*
 * Holds a mutable integer grid coordinate with an optional linked child.
 */
using UnityEngine;

public class CharVector2 {
    public int x;
    public int y;
    public CharVector2 Child;

    public CharVector2(int x, int y) {
        this.x = x;
        this.y = y;

        this.Child = null;
    }

    public string ToPos() {
        // Joins the digits with no separator, so (3, 12) gives "312".
        return x.ToString() + y.ToString();
    }

    public static void Set(CharVector2 aVec2, int x, int y) {
        aVec2.x = x;
        aVec2.y = y;
    }

    public static void Set(CharVector2 a, CharVector2 b) {
        a.x = b.x;
        a.y = b.y;
    }
}
