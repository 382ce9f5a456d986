/*
 * Base for framework components. It requires a FrameworkObject on the same game object and keeps
 * hidden editor foldout state for each component.
 */
using System;
using UnityEngine;

[RequireComponent (typeof (FrameworkObject))]
public class ComponentBase : MonoBehaviour {
	
	[Serializable]
	public class EditorState {
		// var for property editor
		public bool SelfPropertiesFoldoutIsOpened = false;
		public bool FoldoutIsOpened = false;
	}
	
	[HideInInspector]
	public EditorState EdState = new EditorState();
}
