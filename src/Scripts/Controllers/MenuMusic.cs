/*
 * Keeps the object carrying the menu music alive across scene loads.
 */
using UnityEngine;

public class MenuMusic : MonoBehaviour 
{
    
	void Start () 
    {
        DontDestroyOnLoad( gameObject );
	}   
}
