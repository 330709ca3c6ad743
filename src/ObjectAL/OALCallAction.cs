/*
 * An action that calls the stored selector with the stored object when it starts. The factory
 * always sets one object, so startAction invokes selector_(object1_) once per start, and does
 * nothing when the selector is null.
 */
using System;

namespace ObjectAL
{
	public class OALCallAction : OALAction
	{
		public OALCallAction()
		{
		}

		// Factory method
		public static OALCallAction actionWithCallTarget(object callTarget, Action<object> selector, object obj)
		{
			OALCallAction instance = new OALCallAction();
			instance.initWithCallTarget(callTarget, selector, obj);
			return instance;
		}

		private void initWithCallTarget(object callTargetIn, Action<object> selectorIn,
			 object obj)
		{
			selector_ = selectorIn;
			object1_ = obj;
			numObjects_ = 1;
		}

		public override void startAction ()
		{
			base.startAction();
			
			switch (numObjects_)
			{
				case 1:
				if (selector_ != null) {
				  selector_(object1_);
				}
				break;
			}
		}
		
		Action<object> selector_;
		int numObjects_;
		object object1_;
	}
}
