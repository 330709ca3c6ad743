/*
 * Alternates between an active phase lasting a random stamina time and an inactive phase lasting a
 * random recovery time, switching phases as update counts the current timer down. The active
 * setter and update both refill the timer for the phase being entered, and wasActive_ holds the
 * previous state so update can report a switch.
 */
using Foundation;


public class Stamina : NSObject
{
	protected float stamina_;
	protected float staminaMin_;
	protected float staminaMax_;
	protected float staminaRange_;
	protected float recovery_;
	protected float recoveryMin_;
	protected float recoveryMax_;
	protected float recoveryRange_;
	protected bool active_;
	protected bool wasActive_;

	public Stamina(NSDictionary componentData)
	{
		float staminaMin = 0.0f;
		// Without stamina keys the range is 0 to 1, and recovery defaults the same way.
		float staminaMax = 1.0f;
		
		if (componentData.objectForKey("stamina") != null)
		{
			staminaMin = NSValueExtensions.floatValue(componentData.objectForKey("stamina"));
			staminaMax = staminaMin;
		}
		else if ((componentData.objectForKey("stamina_min") != null) && (componentData.objectForKey("stamina_max") != null))
		{
			staminaMin = NSValueExtensions.floatValue(componentData.objectForKey("stamina_min"));
			staminaMax = NSValueExtensions.floatValue(componentData.objectForKey("stamina_max"));
		}

		float recoveryMin = 0.0f;
		float recoveryMax = 1.0f;
		
		if (componentData.objectForKey("recovery") != null)
		{
			recoveryMin = NSValueExtensions.floatValue(componentData.objectForKey("recovery"));
			recoveryMax = recoveryMin;
		}
		else if ((componentData.objectForKey("recovery_min") != null) && (componentData.objectForKey("recovery_max") != null))
		{
			recoveryMin = NSValueExtensions.floatValue(componentData.objectForKey("recovery_min"));
			recoveryMax = NSValueExtensions.floatValue(componentData.objectForKey("recovery_max"));
		}

		// A missing active key means the component starts active.
		bool active = ((componentData.objectForKey("active") != null) ? (bool)componentData.objectForKey("active") : true);

		staminaMin_ = staminaMin;
		staminaMax_ = staminaMax;
		staminaRange_ = staminaMax_ - staminaMin_;
		recoveryMin_ = recoveryMin;
		recoveryMax_ = recoveryMax;
		recoveryRange_ = recoveryMax_ - recoveryMin_;
		// Setting through the property draws the first timer. The setter copies the old default of
		// false into wasActive_, so wasActive_ is overwritten next to keep construction from
		// looking like a switch.
		this.active = active;
		wasActive_ = active;
	}

	public Stamina(float stamina, float recovery, bool active)
		: this(stamina, stamina, recovery, recovery, active)
	{
	}

	public Stamina(float staminaMin, float staminaMax, float recoveryMin, float recoveryMax, bool active)
	{
		staminaMin_ = staminaMin;
		staminaMax_ = staminaMax;
		staminaRange_ = staminaMax_ - staminaMin_;
		recoveryMin_ = recoveryMin;
		recoveryMax_ = recoveryMax;
		recoveryRange_ = recoveryMax_ - recoveryMin_;
		this.active = active;
		wasActive_ = active;
	}

	public float stamina
	{
		get { return stamina_; }
		set
		{
			stamina_ = value;
		}
	}

	public float recovery
	{
		get { return recovery_; }
		set
		{
			recovery_ = value;
		}
	}

	public bool active
	{
		get { return active_; }
		set
		{
			wasActive_ = active_;
			
			active_ = value;
			
			// Entering the active phase draws a new stamina time and clears recovery; leaving it
			// does the reverse.
			if (value)
			{
				stamina_ = randomStamina();
				recovery_ = 0.0f;
			}
			else
			{
				stamina_ = 0.0f;
				recovery_ = randomRecovery();
			}
		}
	}

	public bool wasActive
	{
		get { return wasActive_; }
		set
		{
			wasActive_ = value;
		}
	}

	public static Stamina componentWithDictionary(NSDictionary componentData)
	{
		return new Stamina(componentData);
	}

	public float randomStamina()
	{
		return staminaMin_ + MathUtils.MBRANDOM_0_1() * staminaRange_;
	}

	public float randomRecovery()
	{
		return recoveryMin_ + MathUtils.MBRANDOM_0_1() * recoveryRange_;
	}

	public bool update(float dt)
	{
		// Records the state before this tick, so the return value reports only a switch made
		// during this call.
		wasActive_ = active_;

		if (active_)
		{
			stamina_ -= dt;

			// Stamina 0.5 with dt 0.2 goes to 0.3, then 0.1, then -0.1, which clamps to zero, ends
			// the active phase, draws a recovery time and makes this call return true.
			if (stamina_ < 0.00001f)
			{
				stamina_ = 0.0f;
				active_ = false;
				recovery_ = randomRecovery();
			}
		}
		else
		{
			recovery_ -= dt;

			if (recovery_ < 0.00001f)
			{
				recovery_ = 0.0f;
				active_ = true;
				stamina_ = randomStamina();
			}
		}
		
		return (active_ != wasActive_);
	}
}
