/*
 * Renders short text strings as sprite thumbnails by filling a prebuilt circular letter layout and
 * capturing it. FetchThumbnail answers from cachedDict when it can; otherwise it appends a request
 * to thumbnailQueue. The CreateNext coroutine takes the head request, picks the layout whose size
 * matches, writes one character per slot and captures the layout through ScreenshotCapturer. It
 * then removes that request and starts itself again while requests remain. A null value in
 * cachedDict marks a cached request that is still waiting in the queue, and CreateLevelGrids
 * builds the layouts that CreateNext reads, one for each entry of mapSizes.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class LevelThumbnailCreater : MonoBehaviour {
	/// <summary>
	/// One pending request: the string whose characters fill the slots, the layout size, whether
	/// the sprite goes into cachedDict, and every callback waiting for it.
	/// </summary>
	class ThumbnailItem {
		public string queue;
		public int mapSize;
		public bool cache;
		public System.Action<Sprite> callback;
		public ThumbnailItem(string queue = null, int mapSize = 2, bool cache = true) {
			this.queue = queue;
			this.mapSize = mapSize;
			this.cache = cache;
		}
	};
	[SerializeField]
	private GameObject m_CharItemPrefab;
	static LevelThumbnailCreater _instance;
	[SerializeField]
	private Vector2 m_GridSize = new Vector2(233f, 233f);
	[SerializeField]
	private int[] m_CharDistance = new int[]{ 75, 75, 75, 75, 75 };
	[SerializeField]
	private Sprite[] m_LevelBg = new Sprite[0];
	[SerializeField]
	private int[] m_CharFontSizes = new int[]{ 60, 46, 36, 26, 22 };
	[SerializeField]
	private GameObject[] m_LevelGrids = new GameObject[0];
	/// <summary>
	/// Keyed by the request string; the value is null from the time the request is queued until its
	/// capture finishes, then it holds the sprite.
	/// </summary>
	Dictionary<string, Sprite> cachedDict = new Dictionary<string, Sprite>();

	/// <summary>
	/// Layout sizes, in the same order as m_LevelGrids, m_LevelBg, m_CharDistance and
	/// m_CharFontSizes, which are all read at the same index.
	/// </summary>
	int[] mapSizes = new int[]{ 3, 4, 5, 6, 7 };

	void Awake() {
		for (int i = 0; i < m_LevelGrids.Length; i++) {
			m_LevelGrids[i].SetActive(false);
		}
	}

	/// <summary>
	/// Returns the position of mapSize in mapSizes, so 5 gives 2; a size that is not listed gives
	/// -1, and the levelGrids lookup in CreateNext then throws.
	/// </summary>
	int GetMapSizeIndex(int mapSize) {
		List<int> sizeList = new List<int>(mapSizes);
		return sizeList.IndexOf(mapSize);
	}

	List<ThumbnailItem> thumbnailQueue = new List<ThumbnailItem>();
	/// <summary>
	/// Linear search for the first queued request with this string, or null when none is queued.
	/// </summary>
	ThumbnailItem GetThumbnailItem(string queue) {
		ThumbnailItem item = null;
		for (int i = 0; i < thumbnailQueue.Count; i++) {
			if (thumbnailQueue[i].queue == queue) {
				item = thumbnailQueue[i];
				break;
			}
		}
		return item;
	}

	System.Collections.IEnumerator CreateNext() {
		yield return null;
		ThumbnailItem item = thumbnailQueue[0];
		int mapSize = item.mapSize;
		int idx = GetMapSizeIndex(mapSize);
		GameObject gridGo = levelGrids[idx];
		ThumbnailCharItem[] charItems = gridGo.GetComponentsInChildren<ThumbnailCharItem>();
		for (int i = 0; i < charItems.Length; i++) {
			// Slot i gets the character at position i, so the string needs at least as many
			// characters as the layout has slots.
			charItems[i].SetText(item.queue.Substring(i, 1));
		}

		ScreenshotCapturer.instance.CaptureGameObject(levelGrids[idx],
			gridSize,
			false,
			(Texture2D texture) => {
			Sprite sp = Sprite.Create(
				texture, new Rect(0f, 0f, texture.width, texture.height),
				new Vector2(0.5f, 0.5f));
			if (item.cache)
				cachedDict[item.queue] = sp;
			if (item.callback != null) {
				item.callback(sp);
			}
			// Cleared after use so this request's callbacks are not kept or run again.
			item.callback = null;
		});
		yield return null;
		// The head is removed only here, so FetchThumbnail starts a new run only when it adds to
		// an empty queue, and runs never overlap.
		thumbnailQueue.RemoveAt(0);
		if (thumbnailQueue.Count > 0)
			StartCoroutine(CreateNext());
	}


	public void FetchThumbnail(string queue, int mapSize, bool cache = true, System.Action<Sprite> callback = null) {
		// A key whose value is null means the request is still queued with cache on, so the
		// callback joins that request instead of queuing a duplicate. Without cache no key is
		// stored, so repeated calls each queue their own capture.
		if (cachedDict.ContainsKey(queue)) {
			if (cachedDict[queue] != null) {
				if (callback != null)
					callback(cachedDict[queue]);
			} else
				GetThumbnailItem(queue).callback += callback;
			return;
		}
		ThumbnailItem item = new ThumbnailItem(queue, mapSize, cache);
		item.callback += callback;
		thumbnailQueue.Add(item);
		if (cache)
			cachedDict.Add(queue, null);
		// A count of 1 means the queue was empty and no CreateNext run is active.
		if (thumbnailQueue.Count == 1)
			StartCoroutine(CreateNext());
	}

	public void ClearCache() {
		cachedDict.Clear();
	}

	public Vector2 gridSize {
		get { return m_GridSize; }
	}

	public GameObject[] levelGrids {
		get { return m_LevelGrids; }
	}

	/// <summary>
	/// Rebuilds the layouts from scratch. It removes every child, then for each size n in mapSizes
	/// creates LevelGrid{n}, which holds a background Image and a CharContainer with n prefab
	/// copies spaced evenly around a circle. The serialized arrays need at least as many entries as
	/// mapSizes.
	/// </summary>
	public void CreateLevelGrids() {
		List<GameObject> levelGridsList = new List<GameObject>();
		m_LevelGrids = new GameObject[0];
		// DestroyImmediate removes the child at once, so childCount shrinks and the loop ends.
		while (transform.childCount > 0)
			DestroyImmediate(transform.GetChild(0).gameObject);
		for (int i = 0; i < mapSizes.Length; i++) {
			GameObject goLevelGrid = new GameObject("LevelGrid" + mapSizes[i]);
			goLevelGrid.AddComponent<RectTransform>();
			goLevelGrid.transform.SetParent(transform);
			goLevelGrid.transform.localScale = Vector3.one;
			goLevelGrid.transform.localPosition = Vector3.zero;
			levelGridsList.Add(goLevelGrid);

			GameObject goBg = new GameObject("Bg");
			goBg.AddComponent<RectTransform>();
			goBg.transform.SetParent(goLevelGrid.transform);
			goBg.transform.localScale = Vector3.one;
			goBg.transform.localPosition = Vector3.zero;
			(goBg.transform as RectTransform).sizeDelta = m_GridSize;
			Image goBgImage = goBg.AddComponent<Image>();
			goBgImage.sprite = m_LevelBg[i];

			GameObject goCharContainer = new GameObject("CharContainer");
			goCharContainer.AddComponent<RectTransform>();
			goCharContainer.transform.SetParent(goLevelGrid.transform);
			goCharContainer.transform.localScale = Vector3.one;
			goCharContainer.transform.localPosition = Vector3.zero;
			(goCharContainer.transform as RectTransform).sizeDelta = m_GridSize;

			int mapSize = mapSizes[i];
			for (int j = 0; j < mapSize; j++) {
				GameObject goChar = GameObject.Instantiate(m_CharItemPrefab);
				goChar.name = "Char";
				goChar.transform.SetParent(goCharContainer.transform);
				goChar.transform.localScale = Vector3.one;
				// Angle step in degrees; for n = 4 it is 90, which puts slots at 0, 90, 180 and
				// 270 degrees from the top.
				double rate = 360.0 / mapSize;
				goChar.transform.localPosition = GetNewPoint(j * rate, Vector3.zero, Vector3.up) * m_CharDistance[i];
				ThumbnailCharItem charItem = goChar.GetComponent<ThumbnailCharItem>();
				charItem.SetFontSize(m_CharFontSizes[i]);
			}
		}
		m_LevelGrids = levelGridsList.ToArray();
		for (int i = 0; i < m_LevelGrids.Length; i++) {
			m_LevelGrids[i].SetActive(false);
		}
	}

	/// <summary>
	/// Lazy lookup: the first access finds a loaded instance in the scene and keeps it for later
	/// calls.
	/// </summary>
	public static LevelThumbnailCreater instance {
		get {
			if (_instance == null) {
				_instance = FindObjectOfType<LevelThumbnailCreater>();
			}
				
			return _instance;
		}
	}

	/// <summary>
	/// Turns an angle in degrees into a unit vector measured from straight up and turning
	/// counterclockwise: a = (Rate + 90) converted to radians, so Rate 0 gives (0, 1) and Rate 90
	/// gives (-1, 0).
	/// </summary>
	Vector3 GetNewPoint(double Rate, Vector3 CirPoint, Vector3 MovePoint) {
		double x, y;
		double a;
		a = (Rate + 90) / 180 * Mathf.PI;
		x = Mathf.Cos((float)a);
		y = Mathf.Sin((float)a);
		return new Vector3((float)(x), (float)(y)).normalized;
	}
}
