using static GEvents;
using UnityEngine;

public class AppLaunchState : MonoBehaviour {

    public class AppJustLaunched: ActionEvent<AppJustLaunched>
    {}

    public class MainMenuShowed: ActionEvent<MainMenuShowed>
    {
        public int LaunchNumber;
    }

    static AppLaunchState m_instance = null;

    static int m_launchCountInSession = 0;

	void Start()
	{
	    // Counted in every instance, including duplicates about to be destroyed, so MainMenuShowed
	    // gets a rising number each time one starts while AppJustLaunched fires only once.
	    m_launchCountInSession++;
		if (m_instance == null) {
			//the first instance of this object so set the static var and make it persistant
			m_instance = this;
			DontDestroyOnLoad (gameObject);

		    AppJustLaunched.Call();
		}
		else{
			//There is another instance of this object so it must be destroyed.
			DestroyObject (gameObject);
		}

	    MainMenuShowed.Call(
            new MainMenuShowed {LaunchNumber = m_launchCountInSession}
	   );
	}
}
