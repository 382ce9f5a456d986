/*
 * Builds a tile-swap puzzle from whatever the scene shows in front of this object. Start renders
 * that area into a texture with a temporary orthographic camera. GenerateObjects then cuts the
 * texture into a grid of PuzzleCell tiles, each with its own material offset, and shuffles their
 * positions. m_correctArray holds the cells in solved order, so after each CellSwapped the puzzle
 * is solved when every cell's CellIndex equals its slot. Completion plays a sound, hides the back
 * plane, fades the cells out over FadeoutTime, and then raises OnPuzzleDone and PuzzleDone.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

[RequireComponent(typeof(AutoSubscriber))]
public class CPuzzleGame: ComponentBase 
{
	public GameObject[] HideObjects;
	public Material		CellMaterial;
	public Material     BackMaterial;
	public AudioClip	CellPickedSound = null;
	public AudioClip	CellSwappedSound = null;
	public AudioClip	PuzzleDoneSound = null;

	public float CellWidth = 250.0f;
	public float CellHeight = 250.0f;
	public int CellsXCount = 4;
	public int CellsYCount = 2;
	public float Depth = 1500.0f;
	public float FadeoutTime = 1.0f;
	
	public EventPoint	OnCellSwapped = new EventPoint();
	public EventPoint	OnPuzzleDone = new EventPoint();

	GameObject 	m_backOfPuzzle = null;
	Texture2D	m_texture = null;
	PuzzleCell[] m_correctArray = null;
	
	public class CellSwapped: GEvents.ActionEvent<CellSwapped>
	{
		public PuzzleCell Cell1;
		public PuzzleCell Cell2;
	}

	public class BeginCellSwap: GEvents.ActionEvent<BeginCellSwap>
	{
		public PuzzleCell Cell1;
		public PuzzleCell Cell2;
	}

	public class NotifyCellPicked: GEvents.ActionEvent<NotifyCellPicked>
	{
		public PuzzleCell Cell;
	}

	[GEvents.EventDescription(HandlerRequirement = GEvents.HandlerRequirementType.NotRequired)]
	public class PuzzleInitialized : GEvents.ActionEvent<PuzzleInitialized>{}
	[GEvents.EventDescription(HandlerRequirement = GEvents.HandlerRequirementType.NotRequired)]
	public class PuzzleDone: GEvents.ActionEvent<PuzzleDone>{}

	private void Start ()
	{
		// create camera to make shot of the puzzle
		GameObject camObj = new GameObject ("Temp Camera", typeof(Camera));
		Camera cam = camObj.camera;
		
		cam.orthographic = true;
		cam.nearClipPlane = 0.25f;
		// The camera sees from 0.25 to Depth along +z from this object's position, the same box
		// that OnDrawGizmosSelected draws.
		cam.farClipPlane = Depth;
		cam.transform.position = this.transform.position;
		
		// create target texture
		int texWidth = Mathf.CeilToInt(CellWidth * CellsXCount);
		int texHeight = Mathf.CeilToInt(CellHeight * CellsYCount);
		RenderTexture renderTexture = RenderTexture.GetTemporary (texWidth, texHeight, 1, RenderTextureFormat.Default);
		
		cam.targetTexture = renderTexture;
		// Half the texture height, using integer division, makes one pixel equal one world unit,
		// so the shot covers exactly the grid. For example, a height of 500 gives size 250.
		cam.orthographicSize = renderTexture.height / 2;
		
		// this object shouldn't see by this camera
		foreach(GameObject go in HideObjects)
		{
			foreach(Renderer r in go.GetComponentsInChildren<Renderer> ())
			{
				r.enabled = false;
			}
		}
		
		cam.Render ();
		
		m_texture = new Texture2D(renderTexture.width, renderTexture.height, TextureFormat.RGB24, false);
		
		// ReadPixels reads from the active render target, so the texture is swapped in for the
		// read and the previous target is restored afterwards.
		RenderTexture old = RenderTexture.active;
		RenderTexture.active = renderTexture;
		m_texture.ReadPixels(new Rect(0, 0, texWidth, texHeight), 0, 0);
		m_texture.Apply();
		RenderTexture.active = old;
		
		// show hidden objects
		foreach(GameObject go in HideObjects)
		{
			foreach(Renderer r in go.GetComponentsInChildren<Renderer> ())
			{
				r.enabled = true;
			}
		}
		
		// destroy temp camera
		Destroy (camObj);
		// The temporary texture can be released now, because the pixels have been copied into
		// m_texture.
		RenderTexture.ReleaseTemporary (renderTexture);
		
		// finally generate all game
		GenerateObjects ();

        GEvents.ActionEvent<PuzzleInitialized>.Call();
	}

	private void GenerateObjects()
	{
		m_backOfPuzzle = new GameObject("Back Of Puzzle", typeof(MeshRenderer), typeof(MeshFilter));
		// z = 1 places the back plane behind the cells, which sit at z = 0.
		m_backOfPuzzle.transform.position = new Vector3(transform.position.x, transform.position.y, 1);
		m_backOfPuzzle.GetComponent<MeshFilter>().mesh = GeomUtils.CreatePlaneMesh(CellsXCount * CellWidth, CellsYCount*CellHeight);
		m_backOfPuzzle.renderer.sharedMaterial = this.BackMaterial;

		Mesh cellMesh = GeomUtils.CreatePlaneMesh (CellWidth, CellHeight);
		cellMesh.uv2 = cellMesh.uv1;
		
		// Centres the grid on this object. For example, 4 cells of width 250 start at x - 375,
		// giving centres at -375, -125, 125 and 375.
		float startPosX = transform.position.x - (CellsXCount - 1) * CellWidth / 2;
		float startPosY = transform.position.y - (CellsYCount - 1) * CellHeight / 2;

		m_correctArray = new PuzzleCell[CellsXCount * CellsYCount];
		Vector3[] cellPositionArray = new Vector3[m_correctArray.Length];

		for (int y = 0; y < CellsYCount; ++y)
		{
			float xPos = startPosX;
			for (int x = 0; x < CellsXCount; ++x)
			{
				GameObject cell = new GameObject(
					string.Format("Cell {0}-{1}", x, y), 
				    typeof(MeshRenderer), typeof(MeshFilter), typeof(BoxCollider), typeof(PuzzleCell));

				cell.transform.position = new Vector3(xPos, startPosY, 0);
				cell.GetComponent<MeshFilter>().sharedMesh = cellMesh;
				cell.GetComponent<BoxCollider>().size = new Vector3(CellWidth, CellHeight, 1);
				PuzzleCell pc = cell.GetComponent<PuzzleCell>();
				// Row-major index with y increasing upwards; for example, cell (1,1) in a 4-wide
				// grid gets 5.
				pc.CellIndex = y*CellsXCount + x;

				// should be in places as generated
				m_correctArray[pc.CellIndex] = pc;
				
				cellPositionArray[pc.CellIndex] = cell.transform.position;

				Material material = new Material(CellMaterial);
				material.SetTexture("_MainTex", m_texture);

				// Each cell samples one 1/CellsXCount by 1/CellsYCount piece of the shot. For
				// example, x = 2 in a 4-wide grid uses a u offset of 0.5.
				float xScale = 1.0f / CellsXCount;
				float yScale = 1.0f / CellsYCount;

				material.SetTextureScale("_MainTex", new Vector2(xScale, yScale));
				material.SetTextureOffset ("_MainTex", new Vector2(xScale * x, yScale * y));

				cell.renderer.material = material;
				
				xPos += CellWidth;
			}
			startPosY += CellHeight;
		}
		
		// After the shuffle, CellIndex is the slot the cell now occupies, and the cell moves to
		// that slot's position. A cell is in place only when that slot equals its position in
		// m_correctArray.
		int[] indices = RandomizeCells(m_correctArray.Length);
		
		for(int i = 0; i < m_correctArray.Length; ++i)
		{
			PuzzleCell cell = m_correctArray[i];
			int idx = indices[i];
			cell.CellIndex = idx;
			cell.transform.position = cellPositionArray[idx];
		}
	}

	/// <summary>
	/// Returns an ordering of 0 to count-1. Each slot tries up to five random picks that are
	/// neither its own index nor already taken, then falls back to the lowest free index. That
	/// fallback can be the slot's own index, so a cell may start in place; with count 1, for
	/// example, the result is {0}.
	/// </summary>
	private static int[] RandomizeCells(int count)
	{
		int[] result = new int[count];
		List<int> used = new List<int>();
		int maxAttemptsCount = 5;

		// Fewer than count slots are filled whenever this runs, so it always finds a free index
		// below count.
		Func<int> getAnyUnusedIndex = () =>
		{
			int i = 0;
			for (; i < count; ++i)
				if (!used.Contains(i))
					break;

			return i;
		};

		Func<int, int> getNewPos = (id) => {

			int attempts = maxAttemptsCount;
			int idx;
			bool accepted = false;
			do {
				idx = UnityEngine.Random.Range (0, count);
				if (idx == id || used.Contains (idx)) {
					attempts--;
				} else {
					accepted = true;
				}
			} while (attempts > 0 && !accepted);
			
			if (!accepted)
			{
				// search for unused
				idx = getAnyUnusedIndex.Invoke();
			}
			
			used.Add (idx);
			return idx;
		};

		for (int i = 0; i < result.Length; ++i)
		{
			result[i] = getNewPos(i);
		}
		
		return result;
	}

	void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.green;
		Gizmos.DrawWireCube(transform.position + new Vector3(0, 0, Depth / 2), 
		                    new Vector3(CellWidth * CellsXCount, CellHeight * CellsYCount, Depth));
	}

	IEnumerator Finalize_Routine()
	{
		if (PuzzleDoneSound != null)
		{
			GEvents.FuncEvent<SoundCalls.PlaySingle, AudioSource>.Call(
				new SoundCalls.PlaySingle() { Channel = "Default", Clip = PuzzleDoneSound });
		}

		m_backOfPuzzle.SetActiveRecursively(false);
		
		// Counts down from FadeoutTime to zero, setting each cell's alpha to remaining time over
		// FadeoutTime every frame. For example, FadeoutTime 1 with a 0.25 second frame gives alpha
		// 0.75. Clamping at zero makes the last frame fully transparent.
		float elapsed = FadeoutTime;
		do
		{
			elapsed -= Time.deltaTime;
			if (elapsed < 0)
			{
				elapsed = 0;
			}
			float alpha = elapsed / FadeoutTime;

			foreach(PuzzleCell cell in m_correctArray)
			{
				Color color = cell.renderer.material.color;
				color.a = alpha;
				cell.renderer.material.color = color;
			}
			
			yield return null;
		} while(elapsed > 0);
		
		OnPuzzleDone.Raise(gameObject);
		GEvents.ActionEvent<PuzzleDone>.Call();
	}
	
	[GEvents.EventHandler]
	private void HandleCellSwapped(CellSwapped ev)
	{
		OnCellSwapped.Raise(gameObject);
		
		// check if puzzle is solved
		bool allIsRight = true;
		// A single mismatch means the puzzle is unsolved, so the check stops at the first one.
		for(int i = 0; i < m_correctArray.Length; ++i)
		{
			if ((m_correctArray[i]).CellIndex != i)
			{	
				allIsRight = false;
				break;
			}
		}
		
		if (allIsRight)
		{
			StartCoroutine(Finalize_Routine());
		}
	}
	
	[GEvents.EventHandler]
	private void HandleNotifyCellPicked(NotifyCellPicked ev)
	{
		// A sound plays only when its clip is assigned, and it goes to the Default channel.
		if (CellPickedSound != null)
		{
			GEvents.FuncEvent<SoundCalls.PlaySingle, AudioSource>.Call(
				new SoundCalls.PlaySingle() { Channel = "Default", Clip = CellPickedSound });
		}
	}
	
	[GEvents.EventHandler]
	private void HandleBeginCellSwap(BeginCellSwap ev)
	{
		if (CellSwappedSound != null)
		{
			GEvents.FuncEvent<SoundCalls.PlaySingle, AudioSource>.Call(
				new SoundCalls.PlaySingle() { Channel = "Default", Clip = CellSwappedSound });
		}
	}
}
