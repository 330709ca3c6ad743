/*
 * Spawns game objects on a repeating timer. createEmitter reads the emit type, cap, delay, spawn
 * offset and optional projectile settings from gameObjectData. update counts the delay down and
 * calls emit, which either creates a SteamCloud child or fires a batch of projectiles into the
 * level. Clouds are kept in a list that the emitter updates, caps and forwards day-over events to.
 * destroy stops emission, detaches the emitter from its parent or the level, and deallocates it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Foundation;
using ApplicationServices;
using UnityEngine;
using Cocos2D;

public class Emitter : BLGameObject {
    protected Vector2 position_;
    protected float rotation_;
    /// <summary>
    /// Only SteamCloud objects from emit are added here; projectiles go to the level, so they never
    /// count toward maxObjects_.
    /// </summary>
    protected List<BLGameObject> children;
    
    //Emitter params
    protected bool active_;
    
    protected int emitType_;
    protected int maxObjects_;
    protected float delay_;
    protected float delayMin_;
    protected float delayMax_;
    protected float delayRange_;
    
    protected float offsetX_;
    protected float offsetY_;
    protected bool offsetRelativeToGravity_;
    
    protected ProjectileData projectile_;
    
    /// <summary>
    /// Static and shared by every Emitter; it only feeds the log message in createEmitterGeneric.
    /// </summary>
    private static BLGameObject.GameObjectBasicData initBasic;

    public Emitter() {}
    
    protected override void initWithGameData(NSDictionary emitterGameData) {
        base.initWithGameData(emitterGameData);
        createEmitterWithGameData(emitterGameData);
    }
    
    protected override void initWithType(int type, Vector2 position, float rotation, float scaleX, float scaleY) {
        base.initWithType(type, position, rotation, scaleX, scaleY);
        createEmitter(position, rotation, scaleX, scaleY);
    }
    
    public override void dealloc() {
        base.dealloc();
    }
    
    public void createEmitterWithGameData(NSDictionary emitterGameData) {
        BLGameObject.GameObjectBasicData basic = new BLGameObject.GameObjectBasicData();
        loadGameObjectSettingsFrom(emitterGameData, ref basic, true);
        
        createEmitter(basic.position, basic.rotation, basic.scaleX, basic.scaleY);
    }
    
    public void createEmitter(Vector2 position, float rotation, float scaleX, float scaleY) {
        priority_ = 2;
        
        initBasic.position = position;
        initBasic.rotation = rotation;
        initBasic.scaleX = scaleX;
        initBasic.scaleY = scaleY;
        
        position_ = position;
        rotation_ = rotation;
        
        active_ = true;
    
        emitType_ = gameObjectData.objectForKey("emit_type").intValue();
        maxObjects_ = gameObjectData.objectForKey("max_objects").intValue();
        
        // A single delay key gives a fixed interval. Otherwise both delay_min and delay_max are
        // needed for a random one. If only one of the two is present, the default of 1.0 is used.
        if(gameObjectData.objectForKey("delay") != null) {
            delayMin_ = gameObjectData.objectForKey("delay").floatValue();
            delayMax_ = delayMin_;
            delayRange_ = 0.0f;
        }
        else if(gameObjectData.objectForKey("delay_min") != null && gameObjectData.objectForKey("delay_max") != null) {
            delayMin_ = gameObjectData.objectForKey("delay_min").floatValue();
            delayMax_ = gameObjectData.objectForKey("delay_max").floatValue();
            delayRange_ = delayMax_ - delayMin_;
        }
        
        else {
            delayMin_ = 1.0f;
            delayMax_ = 1.0f;
            delayRange_ = 0.0f;
        }
        
        // Picked the same way as every later delay: min 2 and max 5 give a range of 3, and a
        // random factor of 0.5 gives 2 + 1.5 = 3.5.
        delay_ = delayMin_ + MathUtils.MBRANDOM_0_1() * delayRange_;
        
        
        offsetX_ = gameObjectData.objectForKey("offset_distance_x").floatValue();
        offsetY_ = gameObjectData.objectForKey("offset_distance_y").floatValue();
        
        offsetRelativeToGravity_ = gameObjectData.objectForKey("offset_relative_to_gravity").boolValue();
        
        NSDictionary projectileData = (NSDictionary)gameObjectData.objectForKey("projectile");
        if(projectileData != null) {
            projectile_ = ProjectileData.componentWithDictionary(projectileData);
        }
        
        // maxObjects_ doubles as the list's initial capacity, and a List throws for a negative
        // capacity; 0 means emit applies no cap.
        children = new List<BLGameObject>(maxObjects_);
        
        switch(type_) {
            case 700:
            case 701:
            case 702:
                createEmitterGeneric();
                break;
            default:
                // Unsupported types still keep the settings loaded above, so update and emit keep
                // running for them.
                ccMacros.CCLOGWARN("Emitter type %i not supported!", type_);
                break;
        }
    }
    
        
    public void createEmitterGeneric() {
        ccMacros.CCLOG("Emitter type %i created at %.2f,%.2f", type_, initBasic.position.x, initBasic.position.y);
    }
    
    public BLGameObject emit() {
        // At the cap, null comes back and update leaves delay_ at or below zero, so emit is
        // retried each frame until a child leaves through removeChild.
        if(children.Count == maxObjects_ && maxObjects_ > 0) {
            return null;
        }
            
        BLGameObject obj = null;
        
        switch(emitType_) {                
            case 209:
            case 216:
            {
                // Each component gets its own random factor, e.g. offsetX_ 10 with 0.5 gives 5,
                // before the offset is turned either by MathUtils.angleRadsAtPoint at the emitter
                // minus a quarter turn or by a random angle.
                Vector2 offset = CGPointExtension.ccp(MathUtils.MBRANDOM_0_1() * offsetX_, MathUtils.MBRANDOM_0_1() * offsetY_);
                if(offsetRelativeToGravity_) {
                    offset = CGPointExtension.ccpRotateByAngle(offset, CGGeometry.CGPointZero, MathUtils.angleRadsAtPoint(position_) - Mathf.PI * 0.5f);
                }
                else {
                    offset = CGPointExtension.ccpRotateByAngle(offset, CGGeometry.CGPointZero, MathUtils.MBRANDOM_0_1() * 2.0f * (Mathf.PI * 2.0f));
                }
                Vector2 pos = CGPointExtension.ccpAdd(position_, offset);
                obj = InstantiateWithType_PathData<SteamCloud>(emitType_, pos, rotation_, 1.0f, 1.0f, null);
                // The cloud gets this emitter as Parent and joins children, where update drives it
                // and the cap above counts it.
                obj.Parent = this;
                children.Add(obj);
                break;
            }
            case 304:
                // Relies on projectile_ having been loaded from the "projectile" entry; only the
                // last projectile is returned, or null when the count is zero, which stops update
                // from restarting the delay.
                obj = fireProjectiles();
                break;
            default:
                ccMacros.CCLOGWARN("Emitter emit type %i not supported!", emitType_);
                break;
        }
        
        return obj;
    }    
    
    //Multi-projectile launcher
    public Projectile fireProjectiles() {
        int numProjectiles = projectile_.randomCount();
        Projectile p = null;
        for(int i=0;i<numProjectiles;i++) {
            p = fireProjectile();
        }
        return p;
    }
    
    public Projectile fireProjectile() {
        Vector2 offset = CGPointExtension.ccp(MathUtils.MBRANDOM_0_1() * offsetX_, MathUtils.MBRANDOM_0_1() * offsetY_);
        if(offsetRelativeToGravity_) {
            offset = CGPointExtension.ccpRotateByAngle(offset, CGGeometry.CGPointZero, MathUtils.angleRadsAtPoint(position_) - Mathf.PI * 0.5f);
        }
        else {
            offset = CGPointExtension.ccpRotateByAngle(offset, CGGeometry.CGPointZero, MathUtils.MBRANDOM_0_1() * 2.0f * (Mathf.PI * 2.0f));
        }
        Vector2 pos = CGPointExtension.ccpAdd(position_, offset);
        
        if(projectile_.HasOffset) {
            Vector2 projOffset;
            // Range mode scales the offset to a random fraction of its length, e.g. length 20 and
            // factor 0.25 give 5, then turns it randomly; otherwise the fixed offset is turned by
            // rotation_ + 90 degrees.
            if(projectile_.UseOffsetAsRange) {
                float randLength = MathUtils.MBRANDOM_0_1() * CGPointExtension.ccpLength(projectile_.Offset);
                projOffset = CGPointExtension.ccpMult(CGPointExtension.ccpNormalize(projectile_.Offset), randLength);
                
                projOffset = CGPointExtension.ccpRotateByAngle(projOffset, CGGeometry.CGPointZero, MathUtils.MBRANDOM_0_1() * (Mathf.PI * 2.0f));
            }
            else {
                projOffset = CGPointExtension.ccpRotateByAngle(projectile_.Offset, CGGeometry.CGPointZero, ccMacros.CC_DEGREES_TO_RADIANS(rotation_ + 90.0f));
            }
            
            pos = CGPointExtension.ccpAdd(pos, projOffset);
        }

        Projectile p = InstantiateWithType<Projectile>(projectile_.Type, pos, rotation_, 1.0f, 1.0f);
        Level.currentLevel().addProjectile(p);
        
        Vector2 forceDir;
        
        if(projectile_.DirectionGravityRelative) {
            forceDir = MathUtils.rightAtPoint(pos);
            
            float randAngle = projectile_.DirectionGravityMin + MathUtils.MBRANDOM_0_1() * projectile_.DirectionOffsetRange;
            forceDir = CGPointExtension.ccpRotateByAngle(forceDir, CGGeometry.CGPointZero, ccMacros.CC_DEGREES_TO_RADIANS(randAngle));
        }
        else {
            // The spread is centred on rotation_ + 90: with rotation_ 0 and a range of 30, factors
            // 0, 0.5 and 1 give 75, 90 and 105 degrees.
            float randAngle = (rotation_ + 90.0f) - (0.5f * projectile_.DirectionOffsetRange) + (MathUtils.MBRANDOM_0_1() * projectile_.DirectionOffsetRange);
            forceDir = MathUtils.upAtAngleDegs(randAngle);
        }
        
        Vector2 dir = new Vector2(forceDir.x, forceDir.y);
        dir *= projectile_.randomVelocity();
        
        // The new projectile must already have a physics body, because its velocities are set
        // straight after it is created.
        p.PhysicsSprite.body.SetLinearVelocity(dir);
        p.PhysicsSprite.body.SetAngularVelocity(projectile_.randomAngularVelocity());
        
        return p;
    }
    
    public override void update(float dt) {
        base.update(dt);
        
        // LINQ's Reverse iterates a buffered copy, so a child that removes itself through
        // removeChild during its update does not break the loop.
        foreach(BLGameObject child in children.Reverse<BLGameObject>()) {
            child.update(dt);
        }

        //Update emitter delay and emit game object
        if(active_) {
            delay_ -= dt;
            if(delay_ <= 0.0f) {
                // The delay restarts only when emit yields an object; otherwise emit is tried
                // again next frame.
                if(emit())
                {
                    delay_ = delayMin_ + MathUtils.MBRANDOM_0_1() * delayRange_;
                }
            }            
        }
    }
    
    public override void onDayIsOver() {
        active_ = false;
        foreach(BLGameObject child in children) {
            child.onDayIsOver();
        }        
    }
    
    
    public override void removeChild(BLGameObject child) {
        children.Remove(child);
    }
    
    public void destroy() {
        active_ = false;
        
        // A child emitter leaves through its parent's removeChild, and a top-level one is removed
        // from the level; dealloc runs last in both cases.
        if(parent_) {
            parent_.removeChild(this);
        }
        else {
            Level.currentLevel().removeGameObject(this);
        }
        
        dealloc();
    }
}
