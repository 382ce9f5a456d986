/*
 * Breaks the target's exSprite into a SquareSize by SquareSize grid of quad meshes and flings each
 * piece outward until it leaves the main camera's view. DoActionImpl stores the piece size and the
 * target's material in fields that CreatePlane then reads, so those fields must be set before any
 * plane is built. GetUVByIndex maps each grid cell to its slice of the sprite's atlas rectangle.
 * One MoveParticle coroutine per piece moves and spins it each frame, asking CheckPosition whether
 * it has left the screen before destroying it.
 */
using System.Collections;
using UnityEngine;

[ComponentDescription(Name = "Object Explosion")]
public class ActionObjectExplosion : ActionBase
{
	public int SquareSize;
	public int ParticleSpeed;
	public int ParticleRotation;
	private float m_particle_width;
	private float m_particle_height;
	private Material m_sourceMat;
	protected override void DoActionImpl(GameObject target)
	{
		exSprite sprite = target.GetComponent<exSprite>();
		// Piece size in world units: a 64 by 32 sprite with SquareSize 4 gives pieces 16 by 8.
		m_particle_width = sprite.width / SquareSize;
		m_particle_height = sprite.height / SquareSize;
		m_sourceMat = target.renderer.material;

		Vector3 direction = new Vector3(1.0f, 1.0f, 0);
		for (int i = 0; i < SquareSize; i++)
			for (int j = 0; j < SquareSize; j++)
			{
				GameObject particle = CreatePlane(new Vector2(i, j), target.transform.position, sprite.atlas.elements[sprite.index].coords);


				// Rotates the shared direction by a random angle using the 2D rotation formula.
				// The result carries over to the next piece, so each piece's direction is turned
				// from the previous one.
				float angle = Mathf.Deg2Rad * Random.Range(-180f, 180f);
				float x = -direction.y * Mathf.Sin(angle) + direction.x * Mathf.Cos(angle);
				direction.y = direction.y * Mathf.Cos(angle) + direction.x * Mathf.Sin(angle);
				direction.x = x;

				StartCoroutine(MoveParticle(particle, direction.normalized));
			}
	}


	private IEnumerator MoveParticle(GameObject go, Vector3 direction)
	{
		bool screenOut = false;
		do
		{
			yield return null;
			go.transform.Translate(direction * ParticleSpeed * Time.deltaTime);
			go.transform.RotateAround(Vector3.forward, ParticleRotation * Time.deltaTime);
			screenOut = CheckPosition(go.transform.position);
		} while (!screenOut);
		// Reading MeshFilter.mesh in CreatePlane made a mesh instance owned by this piece, so that
		// mesh is destroyed together with the object.
		Destroy(go.GetComponent<MeshFilter>().mesh);
		Destroy(go);
	}

	private GameObject CreatePlane(Vector2 cell, Vector3 position, Rect atlasCoords)
	{
		GameObject plane = new GameObject("Cell_" + cell.x + "_" + cell.y);
		plane.AddComponent<MeshFilter>();
		plane.AddComponent<MeshRenderer>();

		Mesh mesh = plane.GetComponent<MeshFilter>().mesh;
		mesh.Clear();

		//	vertices
		mesh.vertices = new Vector3[4]{	new Vector3(-m_particle_width/2, - m_particle_height/2, 0), 
										new Vector3(-m_particle_width/2, m_particle_height/2, 0), 
										new Vector3(m_particle_width/2, - m_particle_height/2, 0), 
										new Vector3(m_particle_width/2, m_particle_height/2, 0)
									};
		//	uv
		mesh.uv = GetUVByIndex(cell, atlasCoords);

		// UV2
		mesh.uv2 = new Vector2[]{	new Vector2(0,0), 
									new Vector2(0,1),
									new Vector2(1,0),
									new Vector2(1,1)
								};
		// Triangles
		mesh.triangles = new int[6] {0,1,3, 0,3,2};


		plane.renderer.material = m_sourceMat;
		plane.transform.localPosition = position;

		return plane;
	}

	private Vector2[] GetUVByIndex(Vector2 cell, Rect atlasCoords)
	{
		float coordWidth = (atlasCoords.xMax - atlasCoords.xMin) / SquareSize;
		float coordHeigth = (atlasCoords.yMax - atlasCoords.yMin) / SquareSize;

		return new Vector2[]{	new Vector2(atlasCoords.xMin + cell.x * coordWidth, atlasCoords.yMin + cell.y * coordHeigth),
								new Vector2(atlasCoords.xMin + cell.x * coordWidth, atlasCoords.yMin + (cell.y + 1) * coordHeigth),
								new Vector2(atlasCoords.xMin + (cell.x + 1) * coordWidth, atlasCoords.yMin + cell.y * coordHeigth),
								new Vector2(atlasCoords.xMin + (cell.x + 1) * coordWidth, atlasCoords.yMin + (cell.y + 1) * coordHeigth)
								};
	}

	private bool CheckPosition(Vector3 position)
	{
		Vector3 screenPosition = Camera.mainCamera.WorldToScreenPoint(position);
		// If the particle is still in the visible zone
		if(Camera.mainCamera.pixelRect.Contains(screenPosition))
			return false;
		
		return true;
	}


}
