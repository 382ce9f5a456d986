/*
 * Plays audio clips for a game object through named sound groups. Play first picks a group: with
 * one group it is always used, with several the request's name selects the group and is then
 * cleared, so that group's own play mode chooses the entry. Each SoundGroup chooses an entry by
 * name, in sequence, at random or by shuffle, then sends a PlaySingle request through
 * GEvents.FuncEvent and returns the AudioSource it yields. Whenever nothing is played, the
 * caller's callback is invoked at once, so code waiting for the sound to end still gets notified.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


[ComponentDescription(Name="Sound Host")]
public class CSoundHost : ComponentBase {
	
	public List<SoundGroup> Groups;

	/// <summary>
	/// Seeds one group named "Default" with a fresh GUID Uid, so a new component has a group to
	/// play from.
	/// </summary>
	public CSoundHost() {
		Groups = new List<SoundGroup> { 
			new SoundGroup() { Name="Default", Uid=Guid.NewGuid().ToString() }
		};
	}

	public AudioSource Play(PlayParameter playParameter) {

		PlayParameter param = playParameter;

		if(Groups==null || Groups.Count==0) {
			Logs.LogW("Attempt to play sound [{0}] on [{1}], but clips or groups isn't specified", param.Name, gameObject);
			param.CallCallback();
			return null;
		}


		SoundGroup sg = null;
		// An unnamed request is only valid with exactly one group, because with several there is
		// nothing to pick a group by.
		if(string.IsNullOrEmpty(param.Name)) {

            if (Groups.Count > 1)
            {
                throw new Exception(string.Format("Attempt to play unnamed sound for '{0}', but name is required !", gameObject));
            }
            sg = Groups[0];
        } else {

            // With a single group the name is passed through unchanged and is read by the group as
            // an entry name, so that group must be in ByName mode.
            if (Groups.Count == 1)
            {
                sg = Groups[0];
            } else
            {
                sg = Groups.Find((g) => { return g.Name == param.Name; });
                if (sg == null)
                {
                    Logs.LogW("Attempt to play sound for non existing sound group '{0}' on [{1}]", param.Name, gameObject);
                }

                // The clone keeps the caller's object unchanged. The name was already used to pick
                // the group, so it is cleared, and the group must then not be in ByName mode or
                // its Play throws.
                param = playParameter.Clone();
                param.Name = string.Empty;
            }
		}
		
        
		AudioSource src = null;
		// No matching group: the callback still fires so a caller waiting on completion is not
		// left hanging.
		if(sg==null) {
			param.CallCallback();
		} else {
			src = sg.Play(param);
		} 
		
		return src;
	}
	
	/// <summary>
	/// Mirrors how Play reads a name: with one group it returns that group's entry names, with
	/// several it returns the group names. With no groups it returns an empty list.
	/// </summary>
	public List<string> GetAllNames() {
		var allNames = new List<string>();
		if(Groups!=null && Groups.Count>0) {
		
			if(Groups.Count==1) {
				Groups[0].Entries.ForEach((entry)=>{
					allNames.Add(entry.Name);
				});
			} else {
				Groups.ForEach((soundGroup)=>{
					allNames.Add(soundGroup.Name);
				});
			}
		}
		return allNames;
	}

	[System.Serializable]
	public class SoundEntry {
		public AudioClip Clip;
        public string Uid = string.Empty;
        public string Name = string.Empty;
	}
	public enum PlayType {
		ByName,
		Sequence,
		Random,
		Shuffle
	}
	
	[System.Serializable]
    public class SoundGroup {

		public class EditorState {
			public bool GroupFoldOpened = true;
			public bool EntriesFoldOpened = false;
		}
		[HideInInspector]
		public EditorState EdState = new EditorState();

		
		public string Uid = string.Empty;
		public string Name = string.Empty;
		public List<SoundEntry> Entries = new List<SoundEntry>();
		public string SoundChannelName = string.Empty;
		public PlayType PlayType;

		/// <summary>
		/// Position of the last played entry, shared by Sequence and Shuffle. It starts at -1 so
		/// the first pre-increment yields 0.
		/// </summary>
		int m_index = -1;
		int[] m_shuffledIndices;
		private AudioSource PlayByName(PlayParameter param) {
            var entry = Entries.Find((e) => { return e.Name == param.Name; });
			if(entry!=null) {
                return GEvents.FuncEvent<SoundCalls.PlaySingle, AudioSource>.Call(new SoundCalls.PlaySingle {
					Channel = SoundChannelName,
					Clip    = entry.Clip,
					Volume  = param.Volume,
					Repeats = param.Repeats,
					StopedCallback = param.Callback
				});
			} else {
				Logs.LogW("Can't play sound [{0}] - there is no sound entry with such name", param.Name);
				param.CallCallback();
			}
			return null;
		}

        public AudioSource Play(PlayParameter param) {

            // A name is required in ByName mode and forbidden in every other mode; either mismatch
            // throws ArgumentException.
            if (PlayType == PlayType.ByName)
            {
                if (string.IsNullOrEmpty(param.Name))
                {
                    throw new ArgumentException("Attempt to play unnamed sound, but name is required - because mode is ByName");
                }
            } else
            {
                if(!string.IsNullOrEmpty(param.Name))
                {
                    throw new ArgumentException(string.Format("Attempt to play named sound [{0}], but mode isn't ByName !", param.Name));
                }
            }
			
			AudioSource src = null;
			
			if(Entries == null || Entries.Count == 0) {
				Logs.LogW("No sounds within sound group '{0}'", Name);
				param.CallCallback();
				return null;
			}
			
			int nextIndex = -1;
			switch (PlayType) {
			case PlayType.ByName:
				src = PlayByName(param);
				break;
			case PlayType.Sequence:
				// Wraps around: with 3 entries the indices go 0, 1, 2, 0, 1, ...
				if(++m_index==Entries.Count) {
					m_index = 0;
				}
				nextIndex = m_index;
				break;
				
			case PlayType.Random:
                    // The int overload excludes the upper bound, so the result is 0 to Count-1.
                    nextIndex = UnityEngine.Random.Range (0, Entries.Count);
				break;
				
			case PlayType.Shuffle:
						
				// Rebuilds the permutation when none exists yet or when the entry count has
				// changed since it was made.
				if(m_shuffledIndices==null || m_shuffledIndices.Length==0
				|| m_shuffledIndices.Length!=Entries.Count) {
					m_shuffledIndices = Randomizer.RandomizedIndices(Entries.Count);
				}
				// Once every entry in the permutation has played, a new order is drawn and play
				// restarts at its start.
				if(++m_index==m_shuffledIndices.Length) {
					// Regenerate shuffle
					m_shuffledIndices = Randomizer.RandomizedIndices(Entries.Count);
					// Reset iterator
					m_index = 0;
				}
				nextIndex = m_shuffledIndices[m_index];
				
				break;
			}
		
			// ByName leaves nextIndex at -1, so the source from PlayByName is returned as is.
			if(nextIndex>=0) {
				var entry = Entries[nextIndex];
                src = GEvents.FuncEvent<SoundCalls.PlaySingle, AudioSource>.Call(new SoundCalls.PlaySingle {
					Channel = SoundChannelName,
					Clip    = entry.Clip,
					Volume  = param.Volume,
					Repeats = param.Repeats,
					StopedCallback = param.Callback
				});
			}
			return src;
		}
	}
	
	public class PlayParameter {
		public Action Callback;
		public float Volume = 1f;
		public int Repeats = 1;
		public string Name = string.Empty;

        public void CallCallback() {
            if (Callback != null)
            {
                Callback();
            }
        }

        /// <summary>
        /// A shallow copy: the same Callback delegate is shared with the original.
        /// </summary>
        public PlayParameter Clone()
        {
            return new PlayParameter {
                Callback = Callback,
                Volume = Volume,
                Repeats = Repeats,
                Name = Name
            };
        }
	}

}
