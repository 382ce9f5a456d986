/*
 * Picks the ad backend lazily: ChartBoostAd outside the editor, otherwise or if that is null the
 * on-screen DefaultStubAd. Api prepares on each access, and once chosen the backend is kept.
 */
using static GEvents;

internal class AdvertisementShowed : ActionEvent<AdvertisementShowed>
{}

internal class AdvertisementFailed : ActionEvent<AdvertisementFailed>
{}

[PersistentSingleton]
public class AdManager : Singleton<AdManager> {

    private IAdvertisement m_api;

    public IAdvertisement Api
    {
        get { 
            PrepareApi();
            return m_api; 
        }
    }
    public void PrepareApi()
    {
        if (m_api == null)
        {
            if (!UnityEngine.Application.isEditor)
            {
                m_api = Singleton<ChartBoostAd>.Instance;
            }

            if (m_api == null)
            {
                m_api = Singleton<DefaultStubAd>.Instance;
            }
        }
    }
}
