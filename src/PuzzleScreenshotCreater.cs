/*
 * Builds a square puzzle preview and saves it as a PNG. Init sets the localized ID text and
 * creates mapSize × mapSize cell prefabs under PuzzleGird. It puts the level's characters in the
 * cells whose second index is 0, fills the rest with the null character, and lays all cells out on
 * the grid. TakeScreenshot then captures the whole object.
 */
using RalbeVex.Public;
using UnityEngine;
using UnityEngine.UI;
using System.IO;
public class PuzzleScreenshotCreater : MonoBehaviour {
	public GameObject CharItemPrefab;
	public Grid2D PuzzleGird;
	public Text PuzzleIDText;
	public Sprite[] CPImage;
	public int[] CPFontSize;

	U_CreatePuzzle[,] CPs;

	string puzzleID = string.Empty;


	public void Init(LevelInfo levelinfo,string puzzleID) {
		this.puzzleID = puzzleID;
		SetPuzzleIDText(puzzleID);
		CreatePuzzlePrefabInit(levelinfo.mapSize);
		// CPFontSize and CPImage are indexed by the map size itself, so they need at least mapSize
		// + 1 entries.
		SetLevelSimulation(levelinfo, CPFontSize[levelinfo.mapSize]);
	}
	private void SetPuzzleIDText(string puzzleID) {
		PuzzleIDText.text = AY_Localization.GetText("CreatePuzzle7", new string[]{puzzleID});
	}

	private void CreatePuzzlePrefabInit(int maxSize) {
		CPs = new U_CreatePuzzle[maxSize, maxSize];

		// Flat index i maps to row i / maxSize and column i % maxSize; for size 3, i = 5 gives (1,
		// 2).
		for (int i = 0; i < maxSize * maxSize; i++) {
			GameObject go = Instantiate(CharItemPrefab);
			U_CreatePuzzle cp = go.GetComponent<U_CreatePuzzle>();
			cp.transform.SetParent(PuzzleGird.transform);
			cp.transform.localScale = Vector3.one;
			cp.position = new CharVector2(i / maxSize, i % maxSize);
			cp.Close();
			CPs[i / maxSize, i % maxSize] = cp;
		}
	}

	private void SetLevelSimulation(LevelInfo levelinfo, int fontsize) {
		SetGrid(levelinfo.mapSize);
		SetAllPrefabUI(levelinfo, CPImage[levelinfo.mapSize],fontsize);
		SetAllPrefabPosition(levelinfo.mapSize);
	}

	private void SetGrid(int size) {
		PuzzleGird.SetGrid2D(size, size);
	}

	private void SetAllPrefabUI(LevelInfo levelinfo,Sprite bottom, int fontSize) {
		int maxLen = levelinfo.mapSize;
		for (int i = 0; i < maxLen; i++) {
			for (int j = 0; j < maxLen; j++) {
				// Only cells [j, 0] take the level's characters, queue[j] with j counting from 0,
				// so the queue needs at least mapSize characters.
				CPs[j, i].Set(maxLen, (i == 0 ? levelinfo.queue[j] : LevelInfo.NULL_CHAR).ToString(), bottom, fontSize);
			}
		}
	}
	private void SetAllPrefabPosition(int size) {
		for (int j = 0; j < size; j++) {
			for (int i = 0; i < size; i++) {
				CPs[i, j].GetComponent<RectTransform>().anchoredPosition = PuzzleGird.GetCellPositon(i, j);
			}
		}
	}

	public void TakeScreenshot(string path) {
		// Captures at the RectTransform's sizeDelta in RGB24 and writes the encoded bytes to path,
		// replacing any file already there.
		ScreenshotCapturer.instance.CaptureGameObject(gameObject, (transform as RectTransform).sizeDelta,
			TextureFormat.RGB24,
			false,
			(Texture2D texture) => {
			File.WriteAllBytes(path, texture.EncodeToPNG());
		});
	}

}
