/*
 * Defines the abstract base for game entities: generic factories create a component, parent it
 * under a fixed scene object and then run one of the virtual init overloads, which subclasses
 * override. Every init path ends in initWithType(int), which looks up the per-type entry in static
 * dictionaries read from gameobject_data.plist, so loadData (or setupGameObjects) must run before
 * any object is created, and cleanupData clears that shared state. Protected helpers copy settings
 * from dictionaries into small structs for placement, physics bodies, motors and joints, skipping
 * absent keys so defaults or earlier values stay. Other members build looping animations, weld and
 * revolute joints in the current physics world, movements chosen from per-type or per-instance
 * data, and local-to-global transforms.
 */
using UnityEngine;
using System;
using Cocos2D;
using Box2D.Dynamics;
using Box2D.Collision;
using Box2D.Common;
using Foundation;
using ApplicationServices;

/// <summary>
/// Concrete types must derive from this class and be created through the static Instantiate
/// methods, since the constructor is protected and the data lookups need the init call.
/// </summary>
public abstract class BLGameObject : NSBehaviour, GameObjectProtocol
{   
    // Path.
    private const string ParentName = "Game Objects";

    // Game parameters.
    protected int type_;
    /// <summary>
    /// Per-type entry from GameObjects_, keyed by the type number as a string; set in
    /// initWithType(int) and read later for the animation and movement lookups.
    /// </summary>
    protected NSDictionary gameObjectData;
    protected string typeName_;
    protected uint priority_;
    /// <summary>
    /// Only stored here, through the Parent property.
    /// </summary>
    protected BLGameObject parent_;

    // Game image (static).
    protected string imageName_;

    // Game animation data and state.
    protected CCAnimation animation_;
    /// <summary>
    /// Zero-based frame shown when the animation stops; -1 when the data gives no idle_frame.
    /// </summary>
    protected int animationIdleFrame_;

    // Game objects.
    static NSDictionary GameObjects_;

    // Game movements.
    static NSDictionary GameObjectMovements_;
    
    /// <summary>
    /// Instances come from the static factories, which pair creation with an init call.
    /// </summary>
    protected BLGameObject()
    {
    }

    // Set variable.
    static NSDictionary GameObjectData_ = null;

    // Factory pattern.
    private static T Instantiate<T>() where T : BLGameObject
    {

        // Shared first step of every factory; the component is made through the project's
        // GameObjectExtension helper.
        T gameObject = GameObjectExtension.Instantiate<T>(false);

        // Groups every created object under the scene object named by ParentName.
        GameObjectExtension.ParentTo(gameObject.gameObject, ParentName);

        return gameObject;
    }
    
    /// <summary>
    /// Creates the object from an instance dictionary, whose "type" key picks the per-type entry.
    /// </summary>
    public static T InstantiateWithGameData<T>(NSDictionary gameObjectGameData) where T : BLGameObject
    {
        T gameObject = Instantiate<T>();

        // Virtual call, so a subclass override can read further instance keys before or after the
        // base type lookup.
        gameObject.initWithGameData(gameObjectGameData);

        return gameObject;
    }

    public static T InstantiateWithType<T>(int type) where T : BLGameObject
    {
        T gameObject = Instantiate<T>();

        gameObject.initWithType(type);

        return gameObject;
    }

    /// <summary>
    /// At this level position, rotation and scale are dropped; only subclasses that override the
    /// five-argument initWithType use them.
    /// </summary>
    public static T InstantiateWithType<T>(int type, Vector2 position, float rotation, float scaleX, float scaleY) where T : BLGameObject
    {
        T gameObject = Instantiate<T>();

        gameObject.initWithType(type, position, rotation, scaleX, scaleY);

        return gameObject;
    }
    
    public static T InstantiateWithType_TargetBody<T>(int type, Vector2 position, float rotation, float scaleX, float scaleY, b2Body targetBody) where T : BLGameObject
    {
        T gameObject = Instantiate<T>();

        // The overload with targetBody is chosen by its b2Body parameter; by default the body is
        // ignored.
        gameObject.initWithType(type, position, rotation, scaleX, scaleY, targetBody);

        return gameObject;
    }

    public static T InstantiateWithType_PathData<T>(int type, Vector2 position, float rotation, float scaleX, float scaleY, NSDictionary pathData) where T : BLGameObject
    {
        T gameObject = Instantiate<T>();

        // The overload with pathData is chosen by its NSDictionary parameter; by default the path
        // is ignored.
        gameObject.initWithType(type, position, rotation, scaleX, scaleY, pathData);

        return gameObject;
    }

    public static T InstantiateWithType_PathData_TargetBody<T>(int type, Vector2 position, float rotation, float scaleX, float scaleY, NSDictionary pathData, b2Body targetBody) where T : BLGameObject
    {
        T gameObject = Instantiate<T>();

        gameObject.initWithType(type, position, rotation, scaleX, scaleY, pathData, targetBody);

        return gameObject;
    }

    /// <summary>
    /// The default ignores placement and only does the type lookup, so subclasses needing a
    /// transform must override this overload.
    /// </summary>
    protected virtual void initWithType(int type, Vector2 position, float rotation, float scaleX, float scaleY)
    {
        initWithType(type);
    }

    protected virtual void initWithType(int type, Vector2 position, float rotation, float scaleX, float scaleY, b2Body targetBody)
    {
        // Drops targetBody and forwards through a virtual call, so a subclass that overrides only
        // the five-argument overload still gets its placement applied.
        initWithType(type, position, rotation, scaleX, scaleY);
    }

    protected virtual void initWithType(int type, Vector2 position, float rotation, float scaleX, float scaleY, NSDictionary pathData)
    {
        // Drops pathData but keeps placement via the five-argument overload.
        initWithType(type, position, rotation, scaleX, scaleY);
    }

    protected virtual void initWithType(int type, Vector2 position, float rotation, float scaleX, float scaleY, NSDictionary pathData, b2Body targetBody)
    {
        // Drops both pathData and targetBody; subclasses wanting either must override this
        // overload.
        initWithType(type, position, rotation, scaleX, scaleY);
    }

    // Setup / cleanup.

    public static void setupGameObjects() {
        // Load required data.
        loadData();
    }

    /// <summary>
    /// Clears the shared dictionaries, after which initWithType cannot look up types until
    /// setupGameObjects or loadData runs again.
    /// </summary>
    public static void cleanupGameObjects() {
        // Cleanup.
        cleanupData();
    }

    // Load.

    public static void loadData() {

        // Loads only once; later calls do nothing until cleanupData resets GameObjectData_ to
        // null.
        if(GameObjectData_ == null) {
            
            // The plist path is resolved through the Cocos2D file utilities rather than used as
            // given.
            GameObjectData_ =
                NSDictionary.dictionaryWithContentsOfFile
                    (CCFileUtils.sharedFileUtils().fullPathFromRelativePath("gameobject_data.plist"));
            
            // Per-type entries, keyed by type number as a string, read by initWithType.
            GameObjects_ = (NSDictionary)GameObjectData_.objectForKey("gameobjects");
            // Named movement definitions, referenced by movement_id or movement_ids in a type
            // entry.
            GameObjectMovements_ = (NSDictionary)GameObjectData_.objectForKey("movements");
        }
    }

    // Cleanup.

    public static void cleanupData() {
        
        // Clears all three dictionaries together so a later loadData reloads them as one set.
        if(GameObjectData_ != null) {
            GameObjectData_ = null;
            GameObjects_ = null;
            GameObjectMovements_ = null;
        }
    }

    /// <summary>
    /// Read-only; set only by initWithType(int).
    /// </summary>
    public int Type
    {
        get{
            return type_;
        }
    }

    /// <summary>
    /// Unlike the other identity properties, this one can be overwritten after initialisation.
    /// </summary>
    public string TypeName
    {
        get{
            return typeName_;
        }
        set{
            typeName_ = value;
        }
    }

    /// <summary>
    /// Always 0 at this level, since initWithType(int) resets it and nothing here changes it.
    /// </summary>
    public uint Priority
    {
        get
        {
            return priority_;
        }
    }

    // Parent. Used to keep discrete lists of childrem (compartmentalization).

    public BLGameObject Parent
    {
        get
        {
            return parent_;
        }
        set
        {
            parent_ = value;
        }
    }

    /// <summary>
    /// Either image_name from the type entry or, when that is missing or empty, the type name.
    /// </summary>
    public string ImageName
    {
        get
        {
            return imageName_;
        }
    }

    /// <summary>
    /// Null until createSimpleAnimation finds animation data.
    /// </summary>
    public CCAnimation Animation
    {
        get
        {
            return animation_;
        }
    }

    /// <summary>
    /// This and the following Is properties delegate classification of type_ to the GameObjects
    /// helpers, so they are only meaningful after an init call has set the type.
    /// </summary>
    public bool IsFlower
    {
        get
        {
            return GameObjects.IS_FLOWER(type_);
        }
    }

    public bool IsPickup
    {
        get
        {
            return GameObjects.IS_PICKUP(type_);
        }
    }

    public bool IsEnemy
    {
        get
        {
            return GameObjects.IS_ENEMY(type_);
        }
    }

    public bool IsProjectile
    {
        get
        {
          return GameObjects.IS_PROJECTILE(type_);
        }
    }

    public bool IsDestructable
    {
        get
        {
            return GameObjects.IS_DESTRUCTABLE(type_);
        }
    }

    public bool IsDynamic
    {
        get
        {
            return GameObjects.IS_DYNAMIC(type_);
        }
    }

    public bool IsStructure
    {
        get
        {
            return GameObjects.IS_STRUCTURE(type_);
        }
    }

    public bool IsEmitter
    {
        get
        {
            return GameObjects.IS_EMITTER(type_);
        }
    }

    public bool IsAnimation
    {
        get
        {
            return GameObjects.IS_ANIMATION(type_);
        }
    }

    public bool IsUnique
    {
        get
        {
            return GameObjects.IS_UNIQUE(type_);
        }
    }

    /// <summary>
    /// Placement read by loadGameObjectSettingsFrom; rotation is in whatever unit the data uses.
    /// </summary>
    protected struct GameObjectBasicData
    {
        public Vector2 position;
        public float rotation;
        public float scaleX;
        public float scaleY;
    }

    /// <summary>
    /// Only "type" is read here; other instance keys are left to subclass overrides.
    /// </summary>
    protected virtual void initWithGameData(NSDictionary gameObjectGameData)
    {
        // Common: type.
        object gameObjectType = gameObjectGameData.objectForKey("type");
        // Converted with intValue, so the stored value need not already be a boxed int.
        initWithType(gameObjectType.intValue());
    }

    /// <summary>
    /// Requires loadData first, because GameObjects_ is null before it; the entry key is the
    /// decimal string of the type, so type 12 reads entry "12".
    /// </summary>
    protected virtual void initWithType(int type)
    {
        type_ = type;      

        // Get common game object data.
        gameObjectData = (NSDictionary)GameObjects_.objectForKey(type_.ToString());
        // gameObjectData is used right away, so the type entry is expected to exist.
        typeName_ = (string)gameObjectData.objectForKey("type_name");

        imageName_ = (string)gameObjectData.objectForKey("image_name");

        // An absent or empty image_name falls back to the type name.
        if (string.IsNullOrEmpty(imageName_))
        {
            imageName_ = typeName_;
        }
        
        // Default priority.
        priority_ = 0;
    }

    /// <summary>
    /// Body settings read by loadPhysicsSettingsFrom.
    /// </summary>
    protected struct GameObjectPhysicsData
    {
        public float linearDamping;
        public float angularDamping;
        public float density;
        public float friction;
        public float restitution;
        public float gravityScale;
    }

    /// <summary>
    /// Fills placement from a data dictionary; position and rotation are always read, while scale
    /// comes from one of three sources checked in order.
    /// </summary>
    protected void loadGameObjectSettingsFrom(NSDictionary data, ref GameObjectBasicData gameObjectBasicData, bool defaultScale)
    {
        // Position.

        object position = data.objectForKey("position");

        // Position may already be a Vector2; otherwise it must be a string in the format
        // CGPointFromString parses.
        if(position is Vector2) {
            gameObjectBasicData.position = (Vector2)position;
        } else
        { 
            gameObjectBasicData.position = CGGeometry.CGPointFromString((string)position);
        }

        // Rotation.

        gameObjectBasicData.rotation = (float)data.objectForKey("rotation");
        
        // Scale.
        
        if(defaultScale) {
            // defaultScale takes precedence, so any scale keys in the data are ignored.
            gameObjectBasicData.scaleX = gameObjectBasicData.scaleY = 1.0f;
        } else
        if(data.objectForKey("scale") != null)
        {
            // A single "scale" sets both axes, e.g. scale 2 gives scaleX = scaleY = 2, and
            // scale_x/scale_y are not read.
            gameObjectBasicData.scaleX =
            gameObjectBasicData.scaleY = (float)data.objectForKey("scale");
        }
        else
        {
            // Reached only when "scale" is absent; both scale_x and scale_y are then read.
            gameObjectBasicData.scaleX = (float)data.objectForKey("scale_x");
            gameObjectBasicData.scaleY = (float)data.objectForKey("scale_y");
        }
    }

    /// <summary>
    /// When useDefaults is false the struct keeps the caller's values for any absent key, so one
    /// data set can be layered over another.
    /// </summary>
    protected void loadPhysicsSettingsFrom(NSDictionary data, ref GameObjectPhysicsData gameObjectPhysicsData, bool useDefaults)
    {

        // Defaults are written first so the data keys below override them one by one.
        if (useDefaults)
        {
            gameObjectPhysicsData.linearDamping = 0.1f;
            gameObjectPhysicsData.angularDamping = 0.1f;
            gameObjectPhysicsData.density = 1.0f;
            gameObjectPhysicsData.friction = 0.2f;
            gameObjectPhysicsData.restitution = 0f;
            gameObjectPhysicsData.gravityScale = 1.0f;
        }

        // Linear damping.
        if(data.objectForKey("linear_damping") != null &&
           (float)data.objectForKey("linear_damping") >= 0) {
            // Negative values are skipped, e.g. linear_damping -1 leaves 0.1 in place with
            // defaults on; the same check applies to the next four keys.
            gameObjectPhysicsData.linearDamping = (float)data.objectForKey("linear_damping");
        }                         

        // Angular damping.
        if(data.objectForKey("angular_damping") != null &&
           (float)data.objectForKey("angular_damping") >= 0) {
            gameObjectPhysicsData.angularDamping = (float)data.objectForKey("angular_damping");
        }

        // Density.
        if(data.objectForKey("density") != null &&
           (float)data.objectForKey("density") >= 0) {
            gameObjectPhysicsData.density = (float)data.objectForKey("density");
        }
        
        // Friction.
        if(data.objectForKey("friction") != null &&
           (float)data.objectForKey("friction") >= 0) {
            gameObjectPhysicsData.friction = (float)data.objectForKey("friction");   
        }
        
        // Restitution.
        if(data.objectForKey("restitution") != null &&
           (float)data.objectForKey("restitution") >= 0) {
            gameObjectPhysicsData.restitution = (float)data.objectForKey("restitution");
        }

        // Gravity.
        if(data.objectForKey("gravity_scale") != null) {
          // Unlike the keys above, there is no sign check, so a negative gravity scale is copied
          // as given.
          float gravityScale = (float)data.objectForKey("gravity_scale");

          gameObjectPhysicsData.gravityScale = gravityScale;
        }
    }

    /// <summary>
    /// Motor settings read by loadPhysicsMotorSettingsFrom.
    /// </summary>
    protected struct GameObjectPhysicsMotorData
    {
        public bool enabled;
        public float speed;
        public float maxTorque;
    }

    /// <summary>
    /// Each key is copied only when present; absent keys keep the defaults or the caller's earlier
    /// values.
    /// </summary>
    protected void loadPhysicsMotorSettingsFrom(NSDictionary data, ref GameObjectPhysicsMotorData gameObjectPhysicsMotorData, bool useDefaults) {
        
        if (useDefaults)
        {
            gameObjectPhysicsMotorData.enabled = false;
            gameObjectPhysicsMotorData.speed = 0.0f;
            gameObjectPhysicsMotorData.maxTorque = 0.0f;      
        }
        
        // Motor enabled.
        if (data.objectForKey("motor_enabled") != null)
        {          
          gameObjectPhysicsMotorData.enabled = (bool)data.objectForKey("motor_enabled");                        
        }
        
        // Motor speed.
        if (data.objectForKey("motor_speed") != null)
        {          
          gameObjectPhysicsMotorData.speed = (float)data.objectForKey("motor_speed");                        
        }

        // Motor max torque.
        if (data.objectForKey("motor_max_torque") != null)
        {
          gameObjectPhysicsMotorData.maxTorque = (float)data.objectForKey("motor_max_torque");
        }
    }

    /// <summary>
    /// Prismatic joint settings; translations are stored in physics units after conversion.
    /// </summary>
    protected struct GameObjectPhysicsPrismaticJointData
    {
        public float lowerTranslation;
        public float upperTranslation;
        public bool enableLimit;
        public float maxMotorForce;
        public float motorSpeed;
        public bool enableMotor;
    }

    /// <summary>
    /// Same layering as the other loaders: optional defaults, then one override per key present.
    /// </summary>
    protected void loadPhysicsPrismaticJointSettingsFrom(NSDictionary data, ref GameObjectPhysicsPrismaticJointData gameObjectPhysicsPrismaticJointData, bool useDefaults)
    {
        if (useDefaults)
        {
            gameObjectPhysicsPrismaticJointData.lowerTranslation = 0;
            gameObjectPhysicsPrismaticJointData.upperTranslation = 0;
            gameObjectPhysicsPrismaticJointData.enableLimit = false;
            gameObjectPhysicsPrismaticJointData.maxMotorForce = 0;
            gameObjectPhysicsPrismaticJointData.motorSpeed = 0;
            gameObjectPhysicsPrismaticJointData.enableMotor = false;
        }
        
        // Position Range.
        if (data.objectForKey("lower_translation") != null)
        {
            // Translations are given in pixels and converted to physics units, while motor force
            // and speed below are copied unchanged.
            gameObjectPhysicsPrismaticJointData.lowerTranslation = PhysicsSystem.PIXELS_TO_PHYSICS((float)data.objectForKey("lower_translation"));
        }
        
        if (data.objectForKey("upper_translation") != null)
        {
            gameObjectPhysicsPrismaticJointData.upperTranslation =PhysicsSystem.PIXELS_TO_PHYSICS(  (float)data.objectForKey("upper_translation"));
        }
        
        // Limit enabled.
        if (data.objectForKey("limit_enabled") != null)
        {
          gameObjectPhysicsPrismaticJointData.enableLimit = (bool)data.objectForKey("limit_enabled");
        }
        
        // Motor Force.
        if (data.objectForKey("motor_max_force") != null)
        {
          gameObjectPhysicsPrismaticJointData.maxMotorForce = (float)data.objectForKey("motor_max_force");
        }
        
        // Motor Speed.
        if (data.objectForKey("motor_speed") != null)
        {
          gameObjectPhysicsPrismaticJointData.motorSpeed = (float)data.objectForKey("motor_speed");
        }        
        
        // Motor enabled.
        if (data.objectForKey("motor_enabled") != null)
        {
          gameObjectPhysicsPrismaticJointData.enableMotor = (bool)data.objectForKey("motor_enabled");        
        }
    }

    /// <summary>
    /// Revolute joint settings; angles are stored as read, with no unit conversion here.
    /// </summary>
    protected struct GameObjectPhysicsRotationJointData
    {
        public float lowerAngle;
        public float upperAngle;
        public bool enableLimit;
        public float maxMotorTorque;
        public float motorSpeed;
        public bool enableMotor;
    }

    /// <summary>
    /// Works like the prismatic loader but converts no value, including the angles.
    /// </summary>
    protected void loadPhysicsRotationJointSettingsFrom(NSDictionary data, ref GameObjectPhysicsRotationJointData gameObjectPhysicsRotationJointData, bool useDefaults)
    {
        if (useDefaults)
        {
            gameObjectPhysicsRotationJointData.lowerAngle = 0;
            gameObjectPhysicsRotationJointData.upperAngle = 0;
            gameObjectPhysicsRotationJointData.enableLimit = false;
            gameObjectPhysicsRotationJointData.maxMotorTorque = 0;
            gameObjectPhysicsRotationJointData.motorSpeed = 0;
            gameObjectPhysicsRotationJointData.enableMotor = false;
        }
        
        // Angle Range.
        if (data.objectForKey("lower_angle") != null)
        {
            gameObjectPhysicsRotationJointData.lowerAngle = (float)data.objectForKey("lower_angle");
        }
        
        if (data.objectForKey("upper_angle") != null)
        {
            gameObjectPhysicsRotationJointData.upperAngle = (float)(data.objectForKey("upper_angle"));
        }
        
        // Limit enabled.
        if (data.objectForKey("limit_enabled") != null)
        {
          gameObjectPhysicsRotationJointData.enableLimit = (bool)data.objectForKey("limit_enabled");
        }        
        
        // Motor Torque.
        if (data.objectForKey("motor_max_torque") != null)
        {          
          gameObjectPhysicsRotationJointData.maxMotorTorque = (float)data.objectForKey("motor_max_torque");
        }
        
        // Motor Speed.
        if (data.objectForKey("motor_speed") != null)
        {     
          gameObjectPhysicsRotationJointData.motorSpeed = (float)data.objectForKey("motor_speed");
        }

        // Motor enabled.
        if (data.objectForKey("motor_enabled") != null)
        {          
          gameObjectPhysicsRotationJointData.enableMotor = (bool)data.objectForKey("motor_enabled");
        }
    }

    // Animation.

    public void createSimpleAnimation()
    {
        // Built at most once; later calls keep the existing animation.
        if (animation_ == null)
        {
            // Types without an "animation" entry leave animation_ null, which turns the play and
            // stop methods into no-ops.
            NSDictionary animationData = (NSDictionary)gameObjectData.objectForKey("animation");

            if (animationData != null)
            {
                animation_ = AnimationUtils.createSimpleAnimation_animationData_baseImageName(typeName_, animationData, imageName_);

                // idle_frame is one-based in the data and stored zero-based, e.g. idle_frame 3
                // becomes 2; when absent it is -1.
                animationIdleFrame_ = animationData.objectForKey("idle_frame") != null ? ((int)animationData.objectForKey("idle_frame")-1) : -1;
            }
        }
    }

    /// <summary>
    /// Loops the animation on the given sprite; does nothing unless createSimpleAnimation has built
    /// one.
    /// </summary>
    public void playSimpleAnimationWithSprite(CCSprite sprite)
    {
        if (animation_ != null)
        {
            AnimationUtils.playSimpleAnimationWith_sprite_loop(animation_, sprite, true);
        }
    }

    /// <summary>
    /// Stops on the idle frame read from the data, which may be -1.
    /// </summary>
    public void stopSimpleAnimationWithSprite(CCSprite sprite)
    {
        if (animation_ != null)
        {
            AnimationUtils.stopSimpleAnimationAnimationIdleFrame(sprite, animation_, animationIdleFrame_);
        }
    }

    /// <summary>
    /// Same as above but with a frame chosen by the caller instead of the stored idle frame.
    /// </summary>
    public void stopSimpleAnimationWithSpriteIdleFrame(CCSprite sprite, int idleFrame)
    {
        if (animation_ != null)
        {
            AnimationUtils.stopSimpleAnimationAnimationIdleFrame(sprite, animation_, idleFrame);
        }
    }

    // Joints.

    public b2RevoluteJoint joinRevoluteBodyWithBodyAtPosition(b2Body body1, b2Body body2, Vector2 jointPositionPixels)
    {
        b2RevoluteJointDef revoluteJointDef = new b2RevoluteJointDef();

        // The anchor comes in pixels and is converted per axis to physics units before the joint
        // is set up.
        Vector2 jointPosition = new Vector2(PhysicsSystem.PIXELS_TO_PHYSICS(jointPositionPixels.x), PhysicsSystem.PIXELS_TO_PHYSICS(jointPositionPixels.y));

        revoluteJointDef.Initialize(body1, body2, jointPosition);

        // The joint is created in the world given by BeeLeaderGameLayer.currentPhysicsWorld(); the
        // cast matches the revolute definition passed in.
        return (b2RevoluteJoint)BeeLeaderGameLayer.currentPhysicsWorld().CreateJoint(revoluteJointDef);
    }
    
    public b2WeldJoint joinWeldBodyWithBodyAtPosition(b2Body body1, b2Body body2, Vector2 jointPositionPixels)
    {
        b2WeldJointDef weldJointDef = new b2WeldJointDef();
        
        Vector2 jointPosition = new Vector2(PhysicsSystem.PIXELS_TO_PHYSICS(jointPositionPixels.x), PhysicsSystem.PIXELS_TO_PHYSICS(jointPositionPixels.y));
        
        weldJointDef.Initialize(body1, body2, jointPosition);
        
        // Same steps as the revolute joint, with a weld definition, so the two bodies are held at
        // a fixed relative pose.
        return (b2WeldJoint)BeeLeaderGameLayer.currentPhysicsWorld().CreateJoint(weldJointDef);
    }

    /// <summary>
    /// The base has no body; subclasses that own one override this.
    /// </summary>
    public virtual b2Body getPrimaryBody()
    {
        return null;
    }

    // Movement.

    public MovementProtocol createMovementForNode(CCNode node, NSDictionary instancePathData)
    {
 
      // Movement is found in order: inline "movement", then a named movement via movement_id, then
      // a random pick from movement_ids; each later step runs only if the earlier ones found
      // nothing.
      NSDictionary movementData = (NSDictionary)gameObjectData.objectForKey("movement");
    
      // If no movementData find against movement_id.
      if (movementData == null && gameObjectData.objectForKey("movement_id") != null)
      {           
          movementData = (NSDictionary)GameObjectMovements_.objectForKey((string)gameObjectData.objectForKey("movement_id"));
      }
      
      // Find against movement_ids.
      if (movementData == null && gameObjectData.objectForKey("movement_ids") != null)
      {               
          NSArray movementIds = (NSArray)gameObjectData.objectForKey("movement_ids");
          
          // Passes the last valid index, count minus one (2 for three ids), and uses the returned
          // value directly as the array index.
          uint index = MathUtils.MBRANDOM_0_N((uint)(movementIds.count()-1));
          movementData = (NSDictionary)GameObjectMovements_.objectForKey((string)movementIds.objectAtIndex((int)index));
      }
      
      // Returns null only when there is neither type movement data nor instance path data.
      if(movementData == null && instancePathData == null) {
          return null;
      }
    
      // Instance data first.
      if (instancePathData != null)
      {
          // When instance path data is given, the behaviour comes from the movement entry (inline,
          // movement_id or movement_ids) if there is one; otherwise an empty one gives the defaults.
          NSDictionary linearPathBehaviourData = movementData != null ? (NSDictionary)movementData.objectForKey("linear_path_behaviour") : new NSDictionary();
          
            // Instance path data takes precedence, so the type's own linear_path_data or orbit is
            // not used in this case.
            return MovementLinearPath.movementLinearPath(linearPathBehaviourData, instancePathData, node);
      } else if(movementData.objectForKey("linear_path_data") != null)
      {
          // Without instance data, a linear path needs both the path points and its behaviour from
          // the same movement entry.
          NSDictionary linearPathData = (NSDictionary)movementData.objectForKey("linear_path_data");
          NSDictionary linearPathBehaviourData = (NSDictionary)movementData.objectForKey("linear_path_behaviour");
          
            return MovementLinearPath.movementLinearPath(linearPathBehaviourData, linearPathData, node);
      } else
      
      // Orbit.      
      if (movementData.objectForKey("orbit") != null)
      {          
          // Orbit is tried only when the entry has no linear_path_data.
          NSDictionary orbitData = (NSDictionary)movementData.objectForKey("orbit");
          
            return MovementOrbit.movementOrbitFromDictionaryNode(orbitData, node);
      }
      
      // Reached when the movement entry has neither linear_path_data nor orbit.
      ccMacros.CCLOG("GameObject empty or unsupported movement found, ignoring movement!");

      return null;
    }

    // Position, scale and rotation. (Target = this).

    public Vector2 localToGlobalPosition(Vector2 localPosition, Vector2 globalPosition, float globalRotation)
    {
        // Builds a transform from the global position and a rotation given in degrees; b2Mul
        // rotates the local point and then adds the position, e.g. local (1,0) with global (10,0)
        // and 90 degrees gives (0,1) + (10,0) = (10,1).
        b2Transform transform = new b2Transform();

        Vector2 targetPosition = new Vector2(globalPosition.x, globalPosition.y);

        transform.p = targetPosition;
        // Box2D rotations take radians, hence the conversion from degrees.
        transform.q = new b2Rot(ccMacros.CC_DEGREES_TO_RADIANS(globalRotation));

        Vector2 local = new Vector2(localPosition.x, localPosition.y);
        
        Vector2 targetLocalPosition = b2Math.b2Mul(transform, local);
        
        return CGPointExtension.ccp(targetLocalPosition.x, targetLocalPosition.y);
    }

    public float localToGlobalRotation(float rotation, float globalRotation)
    {
        // Rotations add directly, so both values must be in the same unit, e.g. 30 local and 90
        // global give 120.
        return globalRotation + rotation;
    }

    // Removal of child.

    public virtual void removeChild(BLGameObject child)
    {

    }


    /// NSObject

    public virtual void update(float dt) {
    }

    // Event.

    public virtual void onDayIsOver() {
    }
}
