using Foundation;

namespace ObjectAL {
	/**
	 * A timed action that changes a single property over a fixed duration, starting
	 * at the specified value (defaults to the property's current value), and
	 * changing at a linear rate.
	 *
	 * Example:
	 * @code
	 * // Creates a property action that will fade out a listener in 5 seconds.
	 * OALPropertyAction.actionWithDuration(5.0f, // Takes 5 seconds to finish.
	 *                                      "gain", // Operate on the gain property.
	 *                                      0.0f); // Take the value to 0.
	 * @endcode
	 *
	 * Instead of passing the key by hand, the more specific method can be used:
	 * @code
	 * OALAction action = OALPropertyAction.gainActionWithDuration(3.0f, 0.0f);
	 * @endcode
	 *
	 * This is done to avoid errors due to typos of key values.
	 */
	public class OALPropertyAction : OALAction {
		// ======================================================================
		#region Properties

		private float _startValue;
		private float _endValue;
		private float _delta;
		private string _propertyKey;

		/**
		 * The starting value of the property.
		 *
		 * Note: If this value is set to NaN (not a number), this action will take
		 * the property's current value at the time of preparation (first execution).
		 */
		public float startValue {
		  get {
			return _startValue;
		  }
		  set {
			 _startValue = value;
		  }
		}
		
		/** The value that the property should end up at when this action completes. */
		public float endValue {
		  get {
			return _endValue;
		  }
		  set {
			 _endValue = value;
		  }
		}
		
		/// <summary>
		/// Equals endValue minus startValue and is fixed in prepareWithTarget. Changing startValue
		/// or endValue afterwards does not update it until the next preparation.
		/// </summary>
		private float delta {
		  get {
			return _delta;
		  }
		  set {
			 _delta = value;
		  }
		}
		
		private string propertyKey {
		  get {
			return _propertyKey;
		  }
		  set {
			 _propertyKey = value;
		  }
		}
		#endregion
		
		
		// ======================================================================
		#region Public Methods

		/**
		 * Create a new action.
		 *
		 * @param duration The duration of this action.
		 * @param propertyKey The key of the property this action should operate on.
		 * @param endValue The property's value at the end of this action.
		 * @return A new OALPropertyAction that will animate the property over
		 *         duration seconds.
		 */
		public static OALPropertyAction actionWithDuration( float duration, string propertyKey, float endValue ) {

			var action = new OALPropertyAction ();
			action.initWithDuration(duration, propertyKey, endValue);
			return action;
		}
		
		/**
		 * Create a new action that operates on the gain property.
		 *
		 * @param duration The duration of this action.
		 * @param endValue The gain at the end of this action.
		 */
		public static OALPropertyAction gainActionWithDuration( float duration, float endValue ) {
			// Uses the key string that OALActionTargetExtensions reads and writes.
			return actionWithDuration(duration, "gain", endValue);
		}
		
		/**
		 * Create a new action.
		 *
		 * @param duration The duration of this action.
		 * @param propertyKey The key of the property this action should operate on.
		 * @param endValue The property's value at the end of this action.
		 */
		private void initWithDuration(float duration, string propertyKey, float endValue) {
			
			this.initWithDuration(duration, propertyKey, float.NaN, endValue );
		}

		/**
		 * Create a new action.
		 *
		 * @param duration The duration of this action.
		 * @param propertyKey The key of the property this action should operate on.
		 * @param startValue The property's value at the start of this action.
		 *                   Note: If this value is NaN (not a number), the property's
		 *                   current value will be used.
		 * @param endValue The property's value at the end of this action.
		 */
		private void initWithDuration(float duration, string propertyKey, float startValue, float endValue) {
			
			initWithDuration(duration);
			this.propertyKey = propertyKey;
			this.startValue = startValue;
			this.endValue = endValue;
		}

		
		
		#endregion
		
		// ======================================================================
		#region Overridden OALAction Methods

		/**
		 * This is called the very first time an OALAction is run.
		 * Subclasses should perform any initialization that is specific to their
		 * target type in this method.
		 *
		 * IMPORTANT: You must call your super's method first, before performing
		 * your own initialization.
		 *
		 * @param target The target for this action.
		 */
		public override void prepareWithTarget(OALActionTarget target) {
			base.prepareWithTarget(target);
			// Once filled in, startValue is no longer NaN. Running the same action again therefore
			// starts from the value captured the first time, not from the property's current
			// value.
			if(float.IsNaN(this.startValue)) {
				// For a key other than "gain" this read returns NaN, so startValue and delta stay
				// NaN.
				float initialValue = NSValueExtensions.floatValue( target.valueForKey(propertyKey) );
				this.startValue = initialValue;
			}
			// For example, start 1.0 and end 0.0 give a delta of -1.0, so at proportion 0.25 the
			// property is set to 0.75.
			this.delta = this.endValue - this.startValue;
		}
		
		/**
		 * Subclasses should implement this method to perform the actual timed
		 * action.
		 *
		 * @param proportionComplete Indicates how much of the action should be
		 *        complete already. This will range between 0.0 and 1.0 throughout
		 *        the action's duration.
		 */
		public override void updateCompletion(float proportionComplete ) {
			// The manager passes exactly 1.0 on the last step, so the property ends at startValue
			// + delta.
			float newValue = this.startValue + (this.delta * proportionComplete);
			target.setValue( newValue, propertyKey );
		}
		#endregion
				

	}
}
