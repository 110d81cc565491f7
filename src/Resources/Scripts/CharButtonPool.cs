/*
 * Names the inherited object pool for character buttons, adding no members.
 */
using UnityEngine;

public class CharButtonPool : P_ObjectPool {
    // 增加一個直覺的類別名稱來表示現在這個腳本
}
