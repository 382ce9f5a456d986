/*
 * Keeps an object at a fixed distance from chosen screen edges of the main orthographic camera.
 * Start records the object's offsets from the edges of a view of GameInfo's default size centred
 * on the camera. Every Update re-applies those offsets to the camera's actual bounds. Auto picks
 * the side nearer the object, decided once in Awake from the object's and the camera's bounds
 * centres.
 */
using UnityEngine;

public class BindToScreenSide : MonoBehaviour
{
	public enum BindXType { None, Auto, Left, Right };
	public enum BindYType { None, Auto, Top, Bottom };
	
	public BindXType BindX = BindXType.Auto;
	public BindYType BindY = BindYType.Auto;

	private Vector4 m_targetSideOffset = Vector4.zero;
	private BindXType m_preferredBindX;
	private BindYType m_preferredBindY;

	private void Awake()
	{
		Camera camera = Camera.main;
		Bounds cameraBounds = BoundsEvaluator.GetOrthoCameraBounds(camera);
		Bounds objBounds = BoundsEvaluator.GetBounds(gameObject);
		
		m_preferredBindX = objBounds.center.x > cameraBounds.center.x ? BindXType.Right : BindXType.Left;
		m_preferredBindY = objBounds.center.y > cameraBounds.center.y ? BindYType.Top : BindYType.Bottom;
	}
	
	private void Start()
	{
		ResetPosition(transform.position);
	}
	
	/// <summary>
	/// Recomputes the offsets for pos, then binds at once; Start calls it with the current
	/// position.
	/// </summary>
	public void ResetPosition(Vector3 pos)
	{
		PrepareForPosition(pos);
		BindToScreen();
	}

	private void PrepareForPosition(Vector3 pos)
	{
		Camera camera = Camera.main;
		Bounds cameraBounds = BoundsEvaluator.GetOrthoCameraBounds(camera);
		Vector2 gameResolution = new Vector2(GameInfo.DefaultScreenWidth, GameInfo.DefaultScreenHeight);
		
		float halfWidth = gameResolution.x / 2.0f;
		float halfHeigth = gameResolution.y / 2.0f;
		float edgeRight = cameraBounds.center.x + halfWidth;
		float edgeLeft = cameraBounds.center.x - halfWidth;
		float edgeTop = cameraBounds.center.y + halfHeigth;
		float edgeBottom = cameraBounds.center.y - halfHeigth;

		// Offsets from each default edge are stored as x right, y top, z left, w bottom. With
		// default width 1024 and camera centre x 0, edgeRight is 512, so pos.x 500 stores x -12.
		m_targetSideOffset = new Vector4(pos.x - edgeRight, pos.y - edgeTop, pos.x - edgeLeft, pos.y - edgeBottom );
	}

	private void Update()
	{
		BindToScreen();
	}
	
	private void BindToScreen()
	{
		if(BindX == BindXType.None && BindY == BindYType.None)
			return;
		
		Camera camera = Camera.main;
		Bounds cameraBounds = BoundsEvaluator.GetOrthoCameraBounds(camera);
		Vector3 targetPos = transform.position;
		
		
		//	bind x
		BindXType bindX = BindX;
		if(bindX != BindXType.None)
		{
			if(bindX == BindXType.Auto)
				bindX = m_preferredBindX;

			if(bindX == BindXType.Right)
			{
				float borderRight = cameraBounds.center.x + cameraBounds.extents.x;
				// Continuing the example, a camera with extents.x 600 puts the object at 600 - 12
				// = 588, the same distance from the real right edge.
				targetPos.x = borderRight + m_targetSideOffset.x;
			}
			else
			{
				float borderLeft = cameraBounds.center.x - cameraBounds.extents.x;
				targetPos.x = borderLeft + m_targetSideOffset.z;
			}
		}

		//	bind y
		BindYType bindY = BindY;
		if(bindY != BindYType.None)
		{
			if(bindY == BindYType.Auto)
				bindY = m_preferredBindY;

			if(bindY == BindYType.Top)
			{
				float borderTop = cameraBounds.center.y + cameraBounds.extents.y;
				targetPos.y = borderTop + m_targetSideOffset.y;
			}
			else
			{
				float borderBottom = cameraBounds.center.y - cameraBounds.extents.y;
				targetPos.y = borderBottom + m_targetSideOffset.w;
			}
		}
		
		//	apply	
		transform.position = targetPos;		
	}


}
