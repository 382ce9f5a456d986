/*
 * Shows one entry of another game as a tappable icon. SetGameData must run first: it copies the
 * entry's store id and link, and uses the entry's texture or the fallback. It sizes the icon to
 * that texture, shows the status marker that the scene maker lists for the entry's status, and
 * puts the title below the icon. OnTap hands the entry to OtherGameIcon2 unless its status is
 * Soon.
 */
using UnityEngine;

public class OtherGameIcon : MonoBehaviour
{
	public GameObject Icon;
	public GameObject StatusMarker;
	public GameObject Text;

	public string AppUrl;
	public string StoreId;
	public int Index = 0;

	private OtherGamesDataProvider2.GameEntry m_data;

	public void SetIconTexture(Texture icon)
	{
		Icon.renderer.material.mainTexture = icon;
	}

	public void SetGameData(OtherGamesDataProvider2.GameEntry entryData, Texture defaultTexture)
	{
		StoreId = entryData.StoreId;
		AppUrl = entryData.AppUrl;
		m_data = entryData;

		Texture texture = entryData.Texture == null ? defaultTexture : entryData.Texture;
		SetIconTexture(texture);

		// The scale equals the texture's pixel size, so a 128x96 texture gives scale (128, 96, 1).
		Icon.transform.localScale = new Vector3(texture.width, texture.height, 1.0f);

		OtherGamesSceneMaker.StatusMarkerEntry marker = Singleton<OtherGamesSceneMaker>.Instance
				.StatusMarkers.Find(m => m.Status == entryData.Status);

		// If the status has no marker, or the marker has no texture, the marker object is hidden.
		if (marker == null || marker.Texture == null)
			StatusMarker.SetActive(false);
		else
		{
			StatusMarker.SetActive(true);
			StatusMarker.renderer.material.mainTexture = marker.Texture;
		}

		exSpriteFont textObj = Text.GetComponent<exSpriteFont>();
		textObj.text = entryData.Title;

		// Calculate text position depends of icon's height
		Text.transform.localPosition = new Vector3(0.0f, -texture.height/2.0f, 0.0f);

		Utils.SetupDefaultCollider(gameObject);
	}

	private void OnTap()
	{
		if (m_data.Status == OtherGamesDataProvider2.GameStatus.Soon)
			return;

		OtherGameIcon2.ProcessIconClick(m_data.Title, AppUrl, StoreId);
	}
}
