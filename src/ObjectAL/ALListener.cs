/*
 * Holds a listener's gain and mute flag for its owning context. Gain starts at 1.0 and is stored
 * under a lock on the listener.
 */
using Foundation;

namespace ObjectAL
{
	public class ALListener : NSObject
	{
		public ALListener(ALContext context)
		{
			this.context = context;
			gain = 1.0f;
		}

		public ALContext context { get; private set; }

		public bool muted { get { 
				return m_Muted;
			} set {
				m_Muted = value;
				// Reassigns gain so its setter runs again with the new mute flag.
				gain = gain;
			}
		}
		public float gain { get { return m_Gain; }
			set {
				lock (this) {
					m_Gain = value;
					if (muted) {
						value = 0;
					}
				}
			}
		}

		[UnityEngine.SerializeField]
		private bool m_Muted;
		[UnityEngine.SerializeField]
		private float m_Gain;
	}
}
