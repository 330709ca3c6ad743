/*
 * A floating label of two lines, a large value above a smaller caption, that follows a target
 * point; GameMessages links these into stacks through ParentMessage and ChildMessage. initWithType
 * creates the labels, applies the mode colour and alignment, and fills the caption from the info
 * kind. The show methods make the message visible for a set time. Each frame updateRotation counts
 * that timer down, refreshes running totals from the player or level, and moves the node. The head
 * of a stack springs toward its target, later messages tween toward the one before them, and scale
 * and opacity shrink down the chain when stacking is respected.
 */
using Cocos2D;
using UnityEngine;

public class GameMessage : CCNode, GameMessagePositionProtocol
{
    static private string     ParentName = "Game Messages";

    
    #region Game Message Constants

    /// <summary>
    /// Each mass is drawn between MASS_MIN and MASS_MAX, so MASS_RANGE is 1.0.
    /// </summary>
    const float MASS_MIN            = 0.5f;
    const float MASS_MAX    = 1.5f;
    const float MASS_RANGE          = MASS_MAX - MASS_MIN;

    /// <summary>
    /// Spring constants passed to MB_APPLY_SPRING_MASS; only the head of a stack uses them.
    /// </summary>
    const float positionSpringK          = 0.75f; 
    const float positionSpringB          = 4.0f;

    /// <summary>
    /// Fraction of the remaining gap a chained message closes each update: with 100 units to go it
    /// moves 15, then 12.75 on the next update.
    /// </summary>
    const float tweenAmount = 0.15f;        

    #endregion

        
    #region Game Message Properties

    [SerializeField]
    protected GameMessages  owner_;

    [SerializeField]
    protected GameMessage       parentMessage_;

    [SerializeField]
    protected GameMessage       childMessage_;

    /// <summary>
    /// Anything exposing a position: for the head it is the owner's target, for a chained message
    /// it is the message in front of it.
    /// </summary>
    [SerializeField]
    protected GameMessagePositionProtocol          target_;


    [SerializeField]
    protected GameMessageType           type_;

    [SerializeField]
    protected GameMessageInfo           info_;

    [SerializeField]
    protected GameMessageMode           mode_;

    [SerializeField]
    protected GameMessageLocation       location_;

    /// <summary>
    /// Used as the length of each offset component, so diagonal locations apply it on both axes.
    /// </summary>
    [SerializeField]
    protected float                        distance_;


    /// <summary>
    /// Built by updateAlignment from location_ and distance_, then rotated and scaled in
    /// updateRotation before being added to the target position.
    /// </summary>
    [SerializeField]
    protected Vector2       positionOffset;


    [SerializeField]
    protected Vector2       velocity;

    [SerializeField]
    protected bool                  alwaysSnap_;

    /// <summary>
    /// Set when a hidden message is shown, so its first positioning update jumps straight onto the
    /// target instead of springing from a stale position.
    /// </summary>
    [SerializeField]
    protected bool               positionSnapRequired;

    [SerializeField]
    protected float             mass;

    /// <summary>
    /// Reciprocal of mass, recomputed together with it in randomiseMass.
    /// </summary>
    [SerializeField]
    protected float             invMass;


    [SerializeField]
    protected int               value_;	
    
    /// <summary>
    /// When true, updateRotation overwrites Value every frame for the four running-total kinds.
    /// </summary>
    [SerializeField]
    protected bool              autoUpdateValue_;

    [SerializeField]
    protected CCLabelBMFont     line1Text;

    [SerializeField]
    protected CCLabelBMFont     line2Text;

    
    [SerializeField]
    protected ccColor3B         line1Colour_ = ccColor3B.ccWHITE;

    [SerializeField]
    protected ccColor3B         line2Colour_ = ccColor3B.ccWHITE;
    
    [SerializeField]
    protected bool              isTimed;            // if YES always show and display for time interval

    [SerializeField]
    protected float             delay;              // display time for import messages

    [SerializeField]
    protected bool              respectStacking_;       // if YES respects the message above it in a dynamic messages stack
    
    /// <summary>
    /// Changed through MessageScale and MessageOpacity, which push the values to the node or labels
    /// and down the chain.
    /// </summary>
    [SerializeField]
    protected float             messageScale_;
    
    [SerializeField]
    protected byte              messageOpacity_;
    #endregion
    
    #region Game Message Accessors	
    public void SendTextToGFXCard()
    {
        

    }
   
    
    public string ValueText
    {
        get { return line1Text.String; }
        set {
            if (line1Text.String != value)
            {
                line1Text.String = value;
            }
        }
    }
    public string Text
    {
        get { return line2Text.String; }
        set {
            if (line2Text.String != value)
            {
                line2Text.String = value;
            }
        }
    }
    
    
    public GameMessages Owner
    {
        get { return owner_; }
        set { owner_ = value; }
    }
    
    public GameMessage ParentMessage
    {
        get { return parentMessage_; }
        set {
            // Only a real change re-targets the message; assigning the same parent again leaves
            // scale, opacity and alignment untouched.
            if (parentMessage_ != value)
            {
                parentMessage_ = value;
                               
                if (parentMessage_ != null) 
                {
                    // A chained message follows its parent; with stacking each step is 0.8 of the
                    // parent, so under a parent at scale 1 it gets 0.8 and opacity (byte)(0.8 *
                    // 255) = 204, and the next one 0.64 and 163.
                    target_ = parentMessage_;
                    
                    if (respectStacking_)
                        MessageScale = 0.8f * parentMessage_.MessageScale;
                    else
                        MessageScale = parentMessage_.MessageScale;
                    
                    MessageOpacity = (byte) (messageScale_ * 255);
                } 
                else if (owner_ != null) 
                {
                    // With no parent the message heads its owner's stack, so it follows the
                    // owner's target at full size and opacity.
                    target_ = owner_.Target;
                    MessageScale = 1;
                    MessageOpacity = 255;
                }  
                else
                {
                    target_ = null;
                    MessageScale = 1;
                    MessageOpacity = 255;
                }
                
                // Alignment is refreshed because a chained message copies its anchors from the
                // parent while a head derives them from its own location.
                updateAlignment();
            }
        }
    }
    public GameMessage ChildMessage
    {
        get { return childMessage_; }
        set { 
            childMessage_ = value;
        }
    }


    public GameMessagePositionProtocol Target
    {
        get { return target_; }
        set { target_ = value; }
    }
    
    
    
    public GameMessageType Type
    {
        get { return type_; }
        set { type_ = value; }
    }
    
    public GameMessageInfo Info
    {
        get { return info_; }
        set { info_ = value;}
    }

    public GameMessageMode Mode
    {
        get { return mode_; }
        set { 
            if (mode_ != value)
            {
                mode_ = value;
                
                // Each mode maps to a line-one colour; an unknown mode only logs a warning and
                // keeps the previous colour.
                switch (mode_)
                {
                    case GameMessageMode.Normal:    Line1Colour = Constants.BEELEADER_GAME_MESSAGE_COLOUR_NORMAL;   break;
                        
                    case GameMessageMode.Good:      Line1Colour = Constants.BEELEADER_GAME_MESSAGE_COLOUR_GOOD;     break;
                        
                    case GameMessageMode.Bad:       Line1Colour = Constants.BEELEADER_GAME_MESSAGE_COLOUR_BAD;      break;
                        
                    case GameMessageMode.Info:      Line1Colour = Constants.BEELEADER_GAME_MESSAGE_COLOUR_INFO;     break;
                        
                    case GameMessageMode.Special:   Line1Colour = Constants.BEELEADER_GAME_MESSAGE_COLOUR_SPECIAL;  break;
                        
                    default: ccMacros.CCLOGWARN("GameMessage unsupported mode %i", mode_); break;
                }
                
                // info_ must already be set when this runs; buddy messages hide line one in
                // initWithType, so their caption takes the mode colour instead.
                switch (info_)
                {
                    case GameMessageInfo.BuddyMessage:
                    case GameMessageInfo.BuddyMessageSecondary:
                        Line2Colour = Line1Colour;
                        break;
                        
                    default: break;
                }
            }
        }
    }
    

    public float Distance
    {
        get { return distance_; }
        set { 
            if (distance_ != value)
            {
                distance_ = value;
                
                // force the update
                GameMessageLocation tmpLocation = location_;
                // Count is not a real location; storing it makes the Location setter see a change
                // even when the location is the same, so the offset is rebuilt with the new
                // distance.
                location_ = GameMessageLocation.Count;
                Location = tmpLocation;
                
            }
        }
    }

    public GameMessageLocation Location
    {
        get { return location_; }
        set {
            if (location_ != value)
            {
                location_ = value;
                updateAlignment();
            }
        }
    }

    public bool AlwaysSnap
    {
        get { return alwaysSnap_; }
        set { alwaysSnap_ = value; }
    }

    
    public int Value
    {
        get { return value_; }
        set { 
            if (value_ != value)
            {
                value_ = value;
                string valueStr;
                
                // Running totals are shown plainly; every other kind is a signed change, so 5
                // shows as "+5", -3 as "-3" and 0 as "0".
                if (info_ == GameMessageInfo.PlayerNectar || 
                        info_ == GameMessageInfo.HiveHoney ||
                    info_ == GameMessageInfo.PlayerDistanceTravelled ||
                    info_ == GameMessageInfo.PlayerTimeInfo)
                    valueStr = value_.ToString();
                else
                    valueStr = value_.ToString("+#;-#;0");

                line1Text.String = valueStr;
            }
        }
    }

    public bool AutoUpdateValue
    {
        get { return autoUpdateValue_; }
        set { autoUpdateValue_ = value; }
    }

    public CCLabelBMFont Line1Text { get { return line1Text; } }
    public CCLabelBMFont Line2Text { get { return line2Text; } }


    public ccColor3B Line1Colour
    { 
        get { return line1Colour_; }
        set { 
            // Colours are compared channel by channel, and the label is recoloured only when one
            // differs.
            if (line1Colour_.r != value.r || line1Colour_.g != value.g || line1Colour_.b != value.b)
            {
                line1Colour_ = value;
                line1Text.color = line1Colour_;
            }
        }
    }
    
    public ccColor3B Line2Colour
    { 
        get { return line2Colour_; }
        set { 
            if (line2Colour_.r != value.r || line2Colour_.g != value.g || line2Colour_.b != value.b)
            {
                line2Colour_ = value;
                line2Text.color = line2Colour_;
            }
        }
    }
    
    public bool RespectStacking
    {
        get { return respectStacking_; }
        set { respectStacking_ = value; }
    }
    
    public float MessageScale
    {
        get { return messageScale_; }
        set { 
            if (messageScale_ != value)
            {
                messageScale_ = value;
                scale = messageScale_;
            }
            
            // The cascade runs even when this scale did not change, so re-assigning a head's scale
            // re-applies 0.8 per stacking step all the way down the chain.
            if (childMessage_ != null)
            {
                if (childMessage_.RespectStacking)
                    childMessage_.MessageScale = 0.8f * messageScale_;
                else
                    childMessage_.MessageScale = messageScale_;
            }
        }
    }
    
    public byte MessageOpacity
    {
        get { return messageOpacity_; }
        set { 
            if (messageOpacity_ != value)
            {
                // Both labels always share one opacity.
                messageOpacity_ = value;
                line1Text.opacity = messageOpacity_;
                line2Text.opacity = messageOpacity_;
            }
            
            if (childMessage_ != null)
            {
                // The child's opacity follows its own scale, as in the ParentMessage setter.
                childMessage_.MessageOpacity = (byte) (childMessage_.MessageScale * 255);
            }
        }
    }
    #endregion
    
    #region Construct & Destruct
    /// <summary>
    /// Creates the node and attaches it under the object named ParentName; initWithType must
    /// follow, as in the gameMessageWithType overloads.
    /// </summary>
    public static GameMessage node()
    {
        GameMessage node = GameObjectExtension.Instantiate<GameMessage>(false);
        node.ParentAnchor.ParentTo(ParentName);
        return node;
    }
    
    public static GameMessage  gameMessageWithType(GameMessageType type, GameMessageInfo info, GameMessageMode mode)
    {
        GameMessage message =node();
        // Without a location or distance, a message is centred with distance 50.
        message.initWithType(type, info, mode, GameMessageLocation.Centred, 50);
        return message;
    }
    
    public static GameMessage gameMessageWithType(GameMessageType type, GameMessageInfo info, GameMessageMode mode, GameMessageLocation location) 
    {
        GameMessage message = node();
        message.initWithType(type, info, mode, location, 50);
        return message;
    }
    
    public static GameMessage gameMessageWithType(GameMessageType type, GameMessageInfo info, GameMessageMode mode, GameMessageLocation location, float distance) 
    {
        GameMessage message = node();
        message.initWithType(type, info, mode, location, distance);
        return message;
    }
    
    void initWithType(GameMessageType type, GameMessageInfo info, GameMessageMode mode) 
    {
           initWithType(type, info, mode, GameMessageLocation.Centred, 50);
    }
    
    void initWithType(GameMessageType type, GameMessageInfo info, GameMessageMode mode, GameMessageLocation location) 
    {
        initWithType (type, info, mode, location, 50);
    }
    
    void initWithType(GameMessageType type, GameMessageInfo info, GameMessageMode mode, GameMessageLocation location, float distance) 
    {
        // Starts hidden; the show methods or GameMessages make it visible later.
        setVisible(false, true);
        
        // The suffix switch must wrap the font loading and be undone straight after, because
        // CCFileUtils is shared by all loading.
        setupAssetLoader();
        line1Text =  CCLabelBMFont.labelWithString(string.Empty, "FuturaBeeLarge.fnt", 240, CCTextAlignment.Right);
        line2Text =  CCLabelBMFont.labelWithString(string.Empty, "FuturaBee.fnt", 240, CCTextAlignment.Right);
        restoreAssetLoader();
        
        
        addChild(line1Text);
        addChild(line2Text);
        
        // updateAlignment anchors line one by its bottom and line two by its top, so the value
        // sits just above the caption.
        line1Text.position = new Vector2(0, -2);
        line2Text.position = new Vector2(0, 0);
        
        type_ = type;
        info_ = info;
        // info_ is assigned first because the Mode setter reads it; the Count sentinel forces that
        // setter to run even if mode matches the field's previous value.
        mode_ = GameMessageMode.Count;
        Mode = mode;
        // distance_ must be set before Location, because the Location setter calls
        // updateAlignment, which builds the offset from it.
        distance_ = distance;
        location_ = GameMessageLocation.Count;
        Location = location;
        
        
        // These write the colour fields directly, without the setters, so the labels are not
        // recoloured here.
        line1Colour_    = Constants.BEELEADER_GAME_MESSAGE_COLOUR_NORMAL;
        line2Colour_    = Constants.BEELEADER_GAME_MESSAGE_COLOUR_NORMAL;
        // Only dynamic messages shrink and scale their offset when stacked.
        respectStacking_ = (type_ == GameMessageType.Dynamic);
        
        messageScale_ = 1;
        messageOpacity_ = 255;
        
        value_ = 0;
        randomiseMass();
        
        velocity = new Vector2(0, 0);
        alwaysSnap_ = false;
        positionSnapRequired = false;
        
        isTimed = false;
        delay = 0;
        
        // The info kind picks the caption and whether the value refreshes itself; kinds not listed
        // keep an empty caption.
        switch (info_)
        {
            case GameMessageInfo.PlayerNectar:  
                Text = "BEE LEADER\nNECTAR"; 
                autoUpdateValue_ = true; 
                break;
                
            case GameMessageInfo.PlayerNectarBonus:  
                Text = "NECTAR\nBONUS!"; 
                break;
                
            case GameMessageInfo.PlayerNectarPenalty:
                Text = "NECTAR\nLOST!";
                break;
            
            case GameMessageInfo.PlayerHoneyBonus:
                Text = "HONEY\nBONUS!";
                break;
            
            case GameMessageInfo.PlayerNectarMilestone:
                Text = "SUCKING\nSTREAK!";
                break;
                
            case GameMessageInfo.PlayerTimeBonus:   
                Text = "TIME\nBONUS!";
                break;
                
            case GameMessageInfo.PlayerTimePenalty: 
                Text = "TIME\nLOST!";
                break;
                
            case GameMessageInfo.PlayerTimeInfo:    
                Text = "SECONDS\nLEFT!";
                autoUpdateValue_ = true;
                break;
                
            case GameMessageInfo.PlayerFlowerBonus: 
                Text = "ALL FLOWERS\nFOUND!";
                break;
                
            case GameMessageInfo.PlayerBuddyBonus:  
                Text = "ALL BUDDIES\nFOUND!";
                break;
                
                
            case GameMessageInfo.HiveHoney:
                Text = "HIVE\nHONEY";
                autoUpdateValue_ = true;
                break;
            
            case GameMessageInfo.HiveHoneyBonus:    
                Text = "HONEY\nBONUS!";
                break;
                
            case GameMessageInfo.HiveHoneyMilestone:
                Text = "HIVE\nSTREAK!";
                break;
                
                
            case GameMessageInfo.PlayerFlowersVisited:
                Text = "FLOWERS\nVISITED";
                break;
            
            case GameMessageInfo.PlayerBuddiesFound:
                Text = "BEE BUDDIES\nFOUND";
                break;

            case GameMessageInfo.PlayerDistanceTravelled:
                Text = "DISTANCE\nTRAVELLED";
                autoUpdateValue_ = true;
                break;
                
            case GameMessageInfo.PlayerHighScore:
                Text = "NEW HIGH\nSCORE";
                break;
                
            case GameMessageInfo.BuddyMessage:
                    // Buddy messages show only their caption and always snap to the target instead
                    // of springing.
                    line1Text.setVisible(false, true);
                    alwaysSnap_ = true; 
                    Text = "BUSY\nTIME!";
                    break;
                
            case GameMessageInfo.BuddyMessageSecondary:
                    line1Text.setVisible(false, true);
                    alwaysSnap_ = true;
                    Text = "\n+";
                    break;
                
                
            default:
                break;
        }


        switch (info_)
        {
            case GameMessageInfo.PlayerTimeInfo:
            case GameMessageInfo.BuddyMessage:
                break;
                
            default: SendTextToGFXCard(); break;
        }
    }
    
    public override void dealloc()
    {
        base.dealloc();
    }
    
    #endregion
    
    #region Update Interaction
    public void updateAlignment()
    {
        // A chained message copies the parent's anchors and alignment and keeps its own
        // positionOffset; its location is not consulted while it has a parent.
        if (parentMessage_ != null)
        {
            line1Text.anchorPoint = parentMessage_.line1Text.anchorPoint;
            line2Text.anchorPoint = parentMessage_.line2Text.anchorPoint;
            
            line1Text.alignment = parentMessage_.line1Text.alignment;
            line2Text.alignment = parentMessage_.line2Text.alignment;
        }
        else
        {
            // Each label is pinned to the side facing the target: right-side locations align left,
            // left-side ones align right. With distance 50, Top gives an offset of (0, 50) and
            // BottomLeft gives (-50, -50).
            switch (location_)
            {
                case GameMessageLocation.Top: 
                    positionOffset = new Vector2(0, distance_);
                    line1Text.anchorPoint = new Vector2(0.5f, 0);
                    line2Text.anchorPoint = new Vector2(0.5f, 1);
                    line1Text.alignment = CCTextAlignment.Center;
                    line2Text.alignment = CCTextAlignment.Center;
                    break;
                    
                case GameMessageLocation.TopRight: 
                    positionOffset = new Vector2(distance_, distance_);  
                    line1Text.anchorPoint = new Vector2(0, 0);
                    line2Text.anchorPoint = new Vector2(0, 1);
                    line1Text.alignment = CCTextAlignment.Left;
                    line2Text.alignment = CCTextAlignment.Left;
                    break;
                    
                case GameMessageLocation.Right: 
                    positionOffset = new Vector2(distance_, 0);				
                    line1Text.anchorPoint = new Vector2(0, 0);
                    line2Text.anchorPoint = new Vector2(0, 1);
                    line1Text.alignment = CCTextAlignment.Left;
                    line2Text.alignment = CCTextAlignment.Left;
                    break;
                    
                case GameMessageLocation.BottomRight: 
                    positionOffset = new Vector2(distance_, -distance_); 
                    line1Text.anchorPoint = new Vector2(0, 0);
                    line2Text.anchorPoint = new Vector2(0, 1);
                    line1Text.alignment = CCTextAlignment.Left;
                    line2Text.alignment = CCTextAlignment.Left;
                    break;
                    
                case GameMessageLocation.Bottom: 
                    positionOffset = new Vector2(0, -distance_);
                    line1Text.anchorPoint = new Vector2(0.5f, 0);
                    line2Text.anchorPoint = new Vector2(0.5f, 1); 
                    line1Text.alignment = CCTextAlignment.Center;
                    line2Text.alignment = CCTextAlignment.Center;
                    break;
                    
                case GameMessageLocation.BottomLeft: 
                    positionOffset = new Vector2(-distance_, -distance_);
                    line1Text.anchorPoint = new Vector2(1, 0);
                    line2Text.anchorPoint = new Vector2(1, 1);
                    line1Text.alignment = CCTextAlignment.Right;
                    line2Text.alignment = CCTextAlignment.Right;
                    break;
                    
                case GameMessageLocation.Left:
                    positionOffset = new Vector2(-distance_, 0);
                    line1Text.anchorPoint = new Vector2(1, 0);
                    line2Text.anchorPoint = new Vector2(1, 1);
                    line1Text.alignment = CCTextAlignment.Right;
                    line2Text.alignment = CCTextAlignment.Right;
                    break;
                    
                case GameMessageLocation.TopLeft:
                    positionOffset = new Vector2(-distance_, distance_);
                    line1Text.anchorPoint = new Vector2(1, 0);
                    line2Text.anchorPoint = new Vector2(1, 1);
                    line1Text.alignment = CCTextAlignment.Right;
                    line2Text.alignment = CCTextAlignment.Right;
                    break;
                    
                // Centred leaves positionOffset as it was, which is zero unless an earlier
                // location set it.
                case GameMessageLocation.Centred: 
                default: 
                    line1Text.anchorPoint = new Vector2(0.5f, 0);
                    line2Text.anchorPoint = new Vector2(0.5f, 1); 
                    line1Text.alignment = CCTextAlignment.Center; 
                    line2Text.alignment = CCTextAlignment.Center; 
                    break;
            }
        }
        
        // The change is passed down so the whole chain matches its head.
        if (childMessage_ != null)
            childMessage_.updateAlignment();
    }
    
    
       
    public void updateLayout()
    {
    }
    
    public void randomiseMass()
    {
        // The random factor from MBRANDOM_0_1 is scaled by MASS_RANGE and added to MASS_MIN; a
        // factor of 0.5 gives mass 1.0 and invMass 1.0.
        mass = MASS_MIN + MathUtils.MBRANDOM_0_1() * MASS_RANGE;
        invMass = 1.0f / mass;
    }
    
    
    public void showFor_TimeValueText(float secs, string valueText)                                                                                                                                    
    {
        isTimed = true; 
        delay = secs; 
        ValueText = valueText;
        
        // A message that is already visible only gets the new timer and text; a hidden one is
        // shown, snapped on its next update and given a new mass.
        if (!visible()) 
        {
            setVisible(true, true); 
            positionSnapRequired = true; 
            randomiseMass();
        }
    }
    
    public void show_ForTimeValue(float secs, int value)                                                  
    {
        isTimed = true; 
        delay = secs; 
        Value = value; 
        if (!visible()) 
        {
            setVisible(true, true); 
            positionSnapRequired = true; 
            randomiseMass(); 
        } 
    }
    
    public void show_ForTime(float secs)                                                 
    {
        isTimed = true; 
        delay = secs; 
        
        if (!visible()) 
        {
            setVisible(true, true); 
            positionSnapRequired = true; 
            randomiseMass(); 
        } 
    }
    
    public void updateRotation(float dt, float rotation)
    {
        // The timer runs only while visible; at zero the message hides and loses its velocity, and
        // GameMessages unlinks hidden messages right after this call.
        if (visible() && isTimed)
        {
            delay -= dt;
            
            if (delay <= 0)
            {
                isTimed = false;
                delay = 0;
                setVisible(false, true);
                velocity = new Vector2(0, 0);
            }
        }
        
        if (visible())	
        {
            if (autoUpdateValue_)
            {
                if (info_ == GameMessageInfo.PlayerNectar)
                {
                    // Running totals are truncated to whole numbers for display.
                    Value = (int) Player.currentPlayer().Nectar;
                }
                else if (info_ == GameMessageInfo.HiveHoney)
                {
                    Value = (int) Player.currentPlayer().HiveHoney;
                }
                else if (info_ == GameMessageInfo.PlayerTimeInfo)
                {
                    // Remaining time is rounded up, so 2.1 seconds shows as 3.
                    Value = (int)Mathf.Ceil(Level.currentLevel().DayTimeRemaining);
                }
                else if (info_ == GameMessageInfo.PlayerDistanceTravelled)
                {
                    Value = (int) Player.currentPlayer().DistanceTravelled;
                }
                
            }
            
            // The node takes the given rotation, and the offset below is turned by the same amount
            // so it stays fixed relative to the rotated message.
            this.rotation = rotation;
            
            if (target_ != null)
            {
                // With stacking the offset shrinks with the scale, so an offset of (50, 0) at
                // scale 0.8 becomes (40, 0).
                Vector2 rotatedOffset = CGPointExtension.ccpRotateByAngle(CGPointExtension.ccpMult(positionOffset, respectStacking_ ? messageScale_ : 1), CGPointExtension.ccp(0,0), ccMacros.CC_DEGREES_TO_RADIANS(-rotation));
                
                if (alwaysSnap_ || positionSnapRequired)
                {
                    position = new Vector2(target_.position.x + rotatedOffset.x, target_.position.y + rotatedOffset.y);
                    positionSnapRequired = false;
                }
                else if (parentMessage_ == null)
                {
                    Vector2 destPos = CGPointExtension.ccpAdd(target_.position, rotatedOffset);
                    Vector2 outPos = position;
                    MathUtils.MB_APPLY_SPRING_MASS(ref outPos, destPos, ref velocity, invMass, positionSpringK, positionSpringB, dt);
                    position = outPos;
                }
                else
                {
                    // 'sticky' chaining - child message is attached to parent message with a fixed offset
                    Vector2 destPos = CGPointExtension.ccpAdd(target_.position, rotatedOffset);
                    // Unlike the spring branch, velocity is neither read nor changed here.
                    Vector2 diff = CGPointExtension.ccpMult(CGPointExtension.ccpSub(destPos, position), tweenAmount);
                    position = CGPointExtension.ccpAdd(position, diff);
                }
            }
        }
    }
    
    /// <summary>
    /// Hides the message but, unlike reset, leaves isTimed and delay as they were.
    /// </summary>
    public void resetQuick()
    {
        setVisible(false, true);
    }
    
    /// <summary>
    /// Hides the message and clears the timer, so a later show starts from a clean state.
    /// </summary>
    public void reset()
    {
        setVisible(false, true);
        isTimed = false;
        delay = 0;
    }
    
    #endregion
    
    #region Asset Loader
    public void setupAssetLoader()
    {
        // Sets the shared suffixes to empty for iPad and -hd for retina iPad; restoreAssetLoader
        // puts back -ipad and -ipadhd, so the two are called as a pair.
        CCFileUtils.sharedFileUtils().iPadSuffix = string.Empty;
        CCFileUtils.sharedFileUtils().iPadRetinaDisplaySuffix = "-hd";
    }
    
    public void restoreAssetLoader()
    {
        CCFileUtils.sharedFileUtils().iPadSuffix = "-ipad"; 
        CCFileUtils.sharedFileUtils().iPadRetinaDisplaySuffix = "-ipadhd";
    }
    #endregion

    
    #region Game Message PositionProtocol
    Vector2 GameMessagePositionProtocol.position
    {
        // Exposes the node position so one message can be the target of another, as the
        // ParentMessage setter uses.
        get { return base.position; }
    }

    #endregion   



}
