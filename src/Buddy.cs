/*
 * Runs a small animated companion that floats near a target point under a spring-mass pull and can
 * show short speech messages. The constructor builds a looping wing animation, a hidden sprite, a
 * random mass and oscillation, and a message queue on the sprite. The caller sets TargetPosition
 * and TargetRotation and calls update_OffsetRotationOscillationStrength each frame;
 * showAt_Rotation places the buddy and shows it. InitBuddyMessages must run before
 * showFoundMessage, and showFoundMessage sets the message object that the other show methods write
 * into. The shared text arrays are built lazily and cleared by any buddy's dealloc.
 */
using Foundation;
using Cocos2D;
using UnityEngine;
using ApplicationServices;
using System.Collections.Generic;

public class Buddy : NSObject
{
	/// <summary>
	/// Mass is drawn from this span and stored as its inverse.
	/// </summary>
	private const float BUDDY_MASS_MIN = 0.8f;
	private const float BUDDY_MASS_MAX = 1.2f;
	private const float BUDDY_MASS_RANGE = BUDDY_MASS_MAX - BUDDY_MASS_MIN;

	/// <summary>
	/// Oscillation periods in seconds of accumulated dt, drawn per buddy.
	/// </summary>
	private const float BUDDY_OSC_X_MIN = 1.5f;
	private const float BUDDY_OSC_X_MAX = 2.5f;
	private const float BUDDY_OSC_X_RANGE = BUDDY_OSC_X_MAX - BUDDY_OSC_X_MIN;
	
	private const float BUDDY_OSC_Y_MIN = 1.5f;
	private const float BUDDY_OSC_Y_MAX = 2.5f;
	private const float BUDDY_OSC_Y_RANGE = BUDDY_OSC_Y_MAX - BUDDY_OSC_Y_MIN;
	
	/// <summary>
	/// Oscillation amplitude in each axis before it is scaled by the oscillation strength.
	/// </summary>
	private const float PLAYER_BUDDY_X_OFFSET = 4.0f;
	private const float PLAYER_BUDDY_Y_OFFSET = 4.0f;
	
	/// <summary>
	/// Spring constants passed to MB_APPLY_SPRING_MASS on every update.
	/// </summary>
	private const float PLAYER_BUDDY_positionSpringK = 0.75f;
	private const float PLAYER_BUDDY_positionSpringB = 5.00f;

	

	protected int cacheIndexOffset_;

	protected Vector2 targetPosition_;
	protected float targetRotation_;
	
	protected float oscTime;
	protected float oscXMultiplier;
	protected float oscYMultiplier;
	protected Vector2 oscOffset;
	

	protected CCSprite sprite_;
	protected CCAnimation animation_;
	
	
	

	protected float invMass;
	protected Vector2 velocity;
	
	protected GameMessages messages;
	/// <summary>
	/// One pooled message per buddy in the level; each non-primary buddy pops one when found, and
	/// popping more than TotalBuddies throws on the empty stack.
	/// </summary>
	private static Stack<GameMessage> secondaryBuddyMessages;
	protected GameMessage message;
	private static GameMessage primaryBuddyMessage = null;
	/// <summary>
	/// Index 0 marks the primary buddy, which never shows bonus messages.
	/// </summary>
	private int buddyIndex;
	
	
	
	public Buddy( int cacheIndexOffset )
	{
		cacheIndexOffset_ = cacheIndexOffset;
		
		createBuddy();
	}
	
	public static void InitBuddyMessages()
	{
		secondaryBuddyMessages = new Stack<GameMessage>();
		// Reads the level's buddy count, so a current level must exist before this is called.
		for (int i=0; i<Level.currentLevel().TotalBuddies; i++) {
			secondaryBuddyMessages.Push(GameMessage.gameMessageWithType(GameMessageType.Dynamic, GameMessageInfo.BuddyMessageSecondary, GameMessageMode.Info, GameMessageLocation.Top, 40.0f));
		}
		primaryBuddyMessage = GameMessage.gameMessageWithType(GameMessageType.Dynamic, GameMessageInfo.BuddyMessage, GameMessageMode.Info, GameMessageLocation.Top, 40.0f);
	}
	
	public int CacheIndexOffset {
		get {
			return cacheIndexOffset_;
		}
		set {
			cacheIndexOffset_ = value;
		}
	}
	
	public Vector2 TargetPosition
	{
		get { return targetPosition_;  }
		set { targetPosition_ = value; }
	}
	
	public float TargetRotation
	{
		get { return targetRotation_;  }
		set { targetRotation_ = value; }
	}
	
	public CCSprite Sprite
	{
		get { return sprite_; }
	}
	
	public CCAnimation Animation
	{
		get { return animation_; }
	}
	
	private static NSArray BuddyFoundMessages_;
	private static NSArray BuddyEncouragementMessages_;
	private static NSArray BuddyWarningMessages_;
	
	public static void initSharedMessages()
	{
		// Returns early when the arrays already exist, so repeated calls keep the same arrays.
		if( BuddyFoundMessages_!=null ) { return; }
		
		BuddyFoundMessages_ = NSArray.arrayWithObjects( new string[] {
			"LET'S\nGO!",
			"THANKS\nBUDDY!",
			"FOUND\nME!",
			"HEY\nTHERE!",
			"BUSY\nTIME!",
			"NICE\nONE!",
			"GET\nBUSY!"
		});
		
		BuddyEncouragementMessages_ = NSArray.arrayWithObjects( new string[] {
			"\nYIPPEE!",
			"\nWOOHOO!",
			"\nNICE!",
			"\nSWEET!",
			"\nGREAT!",
			"\nCOOL!",
			"\nCHOICE!",
			"\nAWESOME!",
			"YOU\nRULE!",
			"GOOD\nJOB!",
			"SUPER\nSTUFF!",
			"BUSY\nTIME!"
		});
		
		BuddyWarningMessages_ = NSArray.arrayWithObjects( new string[] {
			"\nAHHH!",
			"\nOUCH!",
			"\nOOPS!",
			"\nOWWW!",
			"\nOH NO!",
			"BOO\nHOO!",
			"LOOK\nOUT!",
			"BEE\nCAREFUL!",
			"LOST\nNECTAR!",
			"FLY\nAWAY!",
			"GET\nMOVING!"
		});
	}
	
	public static void cleanupSharedMessages()
	{
		if( BuddyFoundMessages_==null ) { return; }
		
		BuddyFoundMessages_ = null;
		BuddyEncouragementMessages_ = null;
		BuddyWarningMessages_ = null;
	}
	
	public override void dealloc()
	{
		// Detaches the sprite when it has a parent; otherwise it only cleans up its actions.
		if( sprite_.parent != null ) { sprite_.removeFromParentAndCleanup( true ); }
		else { sprite_.cleanup(); }
		
		// Clears the arrays shared by every buddy; the show methods rebuild them on their next
		// call.
		Buddy.cleanupSharedMessages();

		base.dealloc();
	}
	
	
	
	public void createBuddy()
	{
		string imageName = "small_bee";
		int frames = 3;
		
		
		// create animation
		animation_ = CCAnimation.ccAnimation();
		// A random frame delay between 1/60 and 2/60 seconds keeps buddies from flapping in step.
		animation_.delayPerUnit = (1.0f/60.0f) + MathUtils.MBRANDOM_0_1() * (1.0f/60.0f);
		
		// increasing frames
		for( int i=1; i<=frames; i++ ) {
			string imageFrame = string.Format("{0}_{1}.png", imageName, i);
			CCSpriteFrame spriteFrame = CCSpriteFrameCache.sharedSpriteFrameCache().spriteFrameByName( imageFrame );
			animation_.addSpriteFrame( spriteFrame );
		}
		
		// decreasing frames
		for( int i=frames-1; i>=2; i-- ) {
			string imageFrame = string.Format("{0}_{1}.png", imageName, i);
			CCSpriteFrame spriteFrame = CCSpriteFrameCache.sharedSpriteFrameCache().spriteFrameByName( imageFrame );
			animation_.addSpriteFrame( spriteFrame );
		}
		
		
		// create sprite
		sprite_ = CCSprite.spriteWithSpriteFrame( ((CCAnimationFrame)animation_.frames.objectAtIndex(0)).spriteFrame );
		// Hidden until show, which also starts the animation.
		sprite_.setVisible( false );
		
		randomiseMass();
		velocity = CGGeometry.CGPointZero;
		
		randomiseOscillation();
		
		createMessages();
	}
	
	public void randomiseMass()
	{
		float mass = BUDDY_MASS_MIN + MathUtils.MBRANDOM_0_1() * BUDDY_MASS_RANGE;
		// For example, a mass of 0.8 gives an inverse mass of 1.25, so lighter buddies react more
		// strongly to the spring.
		invMass = 1.0f/mass;
	}
	
	public void randomiseOscillation()
	{
		oscTime = 0.0f;
		oscOffset = CGGeometry.CGPointZero;
		// Turns a period into radians per second; a random factor of 0.5 gives a 2-second period
		// and a multiplier of pi.
		oscXMultiplier = 2.0f * Mathf.PI / (BUDDY_OSC_X_MIN + MathUtils.MBRANDOM_0_1() * BUDDY_OSC_X_RANGE);
		oscYMultiplier = 2.0f * Mathf.PI / (BUDDY_OSC_Y_MIN + MathUtils.MBRANDOM_0_1() * BUDDY_OSC_Y_RANGE);
	}
	
	public void createMessages()
	{
		Buddy.initSharedMessages();
		messages = new GameMessages(sprite_);
	}
	
	public void showAt_Rotation( Vector2 position, float rotation )
	{
		sprite_.position = position;
		sprite_.rotation = rotation;
		targetPosition_ = position;
		targetRotation_ = rotation;
		show();
	}
	
	public void show()
	{
		// Only acts when hidden, so repeated calls do not restart the animation.
		if( !sprite_.visible() ) {
			AnimationUtils.playSimpleAnimationWith_sprite_loop( animation_, sprite_, true );
			sprite_.setVisible( true );
		}
	}
	
	public void hide()
	{
		if( sprite_.visible() ) {
			sprite_.stopAllActions();
			sprite_.setVisible( false );
			
			// Hiding also drops any queued messages.
			hideMessage();
		}
	}
	
	public void update_OffsetRotationOscillationStrength( float dt, Vector2 offset, float rotation, float oscillationStrength )
	{
		if( sprite_.visible() ) {
			// oscillation
			oscTime += dt;
			// Each axis swings up to strength times 4 with its own period, and the spring then
			// pulls the sprite toward the target plus this swing plus the caller's offset, keeping
			// velocity between frames.
			oscOffset.x = oscillationStrength * (PLAYER_BUDDY_X_OFFSET) * MathUtils.sinf(oscTime * oscXMultiplier);
			oscOffset.y = oscillationStrength * (PLAYER_BUDDY_Y_OFFSET) * MathUtils.sinf(oscTime * oscYMultiplier);
			Vector2 position = sprite_.position;
			Vector2 center = CGPointExtension.ccpAdd( CGPointExtension.ccpAdd(targetPosition_,oscOffset), offset );
			MathUtils.MB_APPLY_SPRING_MASS( ref position, center, ref velocity, invMass, PLAYER_BUDDY_positionSpringK, PLAYER_BUDDY_positionSpringB ,dt );
			sprite_.position = position;
			sprite_.rotation = targetRotation_;
			
			messages.update_Rotation( dt, rotation ); // we need the rotation to correctly update the position of the messags (if they're onto a TOP location)
		}
	}
	
	public void showMessage()
	{
		// Puts the message at the front of the queue for 2.5 seconds.
		messages.addMessageToFrontOfQueue_ShowForTime( message, 2.5f );
	}

	public void showMessage( string text )
	{
		message.Text = text;
		showMessage();
	}
	
	public void showMessageWithNumber( int value )
	{
		message.Text = value.ToString();
		showMessage();
	}
		
	public void showFoundMessage( int buddyIndex )
	{
		this.buddyIndex = buddyIndex;
		
		// determine whether it's a primary or secondary buddy
		if(buddyIndex == 0) {
			this.message = primaryBuddyMessage;
		}
		else {
			// Non-primary buddies each take their own pooled message.
			this.message = secondaryBuddyMessages.Pop();
		}
		
		message.scale = BUDDY_MASS_MIN;
		showMessage();
	}
	
	public void showEncouragementMessage()
	{
		Buddy.initSharedMessages();
		message.Text = (string)(BuddyEncouragementMessages_.objectAtIndex( (int)MathUtils.MBRANDOM_0_N((uint)(BuddyEncouragementMessages_.count()-1)) ));
		showMessage();
	}
	
	public void showWarningMessage()
	{
		Buddy.initSharedMessages();
		message.Text = (string)(BuddyWarningMessages_.objectAtIndex( (int)MathUtils.MBRANDOM_0_N((uint)(BuddyWarningMessages_.count()-1)) ));
		showMessage();
	}
	
	public void showBonusMessage( string text )
	{
		if(buddyIndex == 0) {
			return;
		}
		
		message.Text = text;
		// Bonus messages stay between 2.5 and 3.5 seconds, so several buddies do not vanish at
		// once.
		float time = 2.5f + MathUtils.MBRANDOM_0_1() * 1.0f;
		messages.addMessageToFrontOfQueue_ShowForTime( message, time );
	}
	
	public void hideMessage()
	{
		messages.clearQueue();
	}
	
	
}
