/*
 * Keeps instances of one prefab under a pool object. The static helper tops the list up to a count
 * and can park every instance inactive under the pool again.
 */
using System.Collections.Generic;
using UnityEngine;

public class P_ObjectPool : MonoBehaviour {
    public GameObject prefab;                               // 池中物件的原型
    public List<GameObject> Pool = new List<GameObject>();  // 池中的物件

    public int Count {
        get { return Pool.Count; }
    }
}

public static class P_PoolHelper {
    // 物件不足 count 個時補足(未啟用，放在池底下)
    public static void InitPool(P_ObjectPool pool, int count) {
        // Existing instances count too, so a second call with the same count adds nothing.
        while (pool.Pool.Count < count) {
            GameObject go = Object.Instantiate(pool.prefab);
            go.SetActive(false);
            go.transform.SetParent(pool.transform, false);
            pool.Pool.Add(go);
        }
    }

    // 全部物件收回池中
    public static void BackToPool(P_ObjectPool pool) {
        for (int i = 0; i < pool.Pool.Count; i++) {
            pool.Pool[i].SetActive(false);
            // Passing false keeps each object's local placement under the pool.
            pool.Pool[i].transform.SetParent(pool.transform, false);
        }
    }
}
