/*
 * One icon in the other-games panel, filled from a data provider entry by SetGameData. It stores
 * the entry's title and URL for taps and shows the entry's texture or a supplied default. It tints
 * the icon and sets a status sprite from the first marker that matches the entry's status. Taps on
 * entries with Soon status are ignored; other taps pass through a parental-control check before
 * opening the URL.
 */
using UnityEngine;
using System;

using System.Collections;
using System.Collections.Generic;

public class OtherGameIcon2 : MonoBehaviour {
  [Serializable]
  public class StatusMarker {
    public OtherGamesDataProvider2.GameStatus Status;
    public string SpriteName;
    public Color IconColor = Color.white;
  }
  
	public UISprite SpriteStatus;
	public UILabel LabelText;
	public UITexture TextureIcon;
  
  public List<StatusMarker> StatusMarkers;
    
  public string Uid;
  public string AppUrl;
  public string Title;
	public string StoreId;

  private OtherGamesDataProvider2.GameStatus m_status;
    
    private static bool ForceOpenInBrowser {
      get {
        bool isIPad = SystemInfo.deviceModel.ToLower().StartsWith("ipad");
        bool isIPhone = Tornevio.SysInfoHelper.OSName == "iPhone OS";
        if (!isIPad || !isIPhone) {
          return false;
        }
        int[] ver = Tornevio.SysInfoHelper.OSVersion;

        bool isiOs6 = (ver.Length > 0) && (ver[0] == 6);
        return isiOs6;
      }
    }
    
  public static void ProcessIconClick(string title,
                                      string url,
                                      string storeId) {
    // The URL opens and the tap statistic is recorded only when the parental-control callback
    // reports success; a refusal does nothing.
    Singleton<GameInfo>.Instance.ProcessParentalControl(
      (isOk) => {
        if (isOk) {
          Singleton<StatManager>.Instance.OtherGameTapEvent(title);
          Application.OpenURL(url);
        }
      });
  }

  private void OnClick() {
    if (m_status == OtherGamesDataProvider2.GameStatus.Soon) {
      return;
    }
    
    ProcessIconClick(Title, AppUrl, StoreId);
  }
    
  public void SetGameData(OtherGamesDataProvider2.GameEntry entryData, Texture defaultTexture) {
    Uid = entryData.Uid;
    StoreId = entryData.StoreId;
    AppUrl = entryData.AppUrl;
    Title = entryData.Title;

    m_status = entryData.Status;

    Texture iconTexture = entryData.Texture == null ? defaultTexture : entryData.Texture;
    TextureIcon.mainTexture = iconTexture;
    LabelText.text = Title;
    
    var statusMarker = StatusMarkers.Find((mm) => { return mm.Status == entryData.Status; } );
    // With no marker for this status, the icon stays plain white and the status sprite is hidden.
    if (statusMarker == null) {
      TextureIcon.color = Color.white;
      SpriteStatus.gameObject.SetActive(false);
    } else {
      TextureIcon.color = statusMarker.IconColor;
      SpriteStatus.gameObject.SetActive(true);
      SpriteStatus.spriteName = statusMarker.SpriteName;
    }
  }

  /// <summary>
  /// Replaces only the icon texture, leaving the label, tint and status sprite as SetGameData set
  /// them.
  /// </summary>
  public void SetIconTexture(Texture iconTexture) {
    TextureIcon.mainTexture = iconTexture; 
  }
}
