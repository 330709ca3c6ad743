/*
 * Sorts Box2D contact callbacks into per-category lists and flags so they can be acted on later in
 * one pass. BeginContact and EndContact classify each fixture pair as a player body, player sensor
 * or projectile contact, and add or remove enemies, pickups, flowers and projectiles. PostSolve
 * adds collision impulses to damageable objects. handleContacts hands the collected lists to the
 * level, the player and the objects, and reset clears the per-pass lists. reset leaves
 * flowerContactList and the enemy sensor and vision lists alone, so those carry ongoing overlaps
 * across passes and are kept up by begin and end pairs.
 */
using System.Collections.Generic;
using Cocos2D;
using ListExtension = Extensions.ListExtension;
using Box2D.Dynamics;
using Box2D.Collision;

public class GameContactListener : PhysicsSystemContactListener
{
   /// <summary>
   /// Each flag shows whether its matching list has had entries added since the last reset. reset
   /// clears a list only when its flag is set, so adding to a list without setting its flag leaves
   /// the entries behind.
   /// </summary>
   public bool hasFlowerContacts;
   public bool hasFlowerBeginContacts;
   public bool hasFlowerEndContacts;
   public bool hasPickupContacts;
   public bool hasDestructableImpulseContacts;
   public bool hasEnemyContacts;
   public bool hasEnemySensorContacts;
   public bool hasEnemyVisionContacts;
   public bool hasProjectilePlayerContacts;
   public bool hasProjectileContacts;

   /// <summary>
   /// When false, PostSolve returns at once and no impulses are collected. The constructor sets it
   /// to true.
   /// </summary>
   public bool postSolveEnabled;

   public List<Flower> flowerContactList = new List<Flower>();
   public List<Flower> flowerBeginContactList = new List<Flower>();
   public List<Flower> flowerEndContactList = new List<Flower>();
   public List<Pickup> pickupContactList = new List<Pickup>();
   public List<DestructableProtocol> destructableImpulseContactList = new List<DestructableProtocol>();
   public List<EnemyProtocol> enemyContactList = new List<EnemyProtocol>();
   public List<EnemyProtocol> enemySensorContactList = new List<EnemyProtocol>();
   public List<EnemyProtocol> enemyVisionContactList = new List<EnemyProtocol>();
   public List<ProjectileProtocol> projectilePlayerContactList = new List<ProjectileProtocol>();
   public List<ProjectileProtocol> projectileContactList = new List<ProjectileProtocol>();
   
   /// <summary>
   /// Game layer that gives access to the player, the level, and the hide and hive sensors that the
   /// handlers call into.
   /// </summary>
   protected BeeLeaderGameLayer gameLayer_;
   
   public GameContactListener (BeeLeaderGameLayer gameLayer)
   {
      gameLayer_ = gameLayer;
      postSolveEnabled = true;
   }
   
   ~GameContactListener ()
   {
   }

   public override void BeginContact (b2Contact contact)
   {
      b2Fixture fixture_a = contact.GetFixtureA();
      b2Fixture fixture_b = contact.GetFixtureB();

      // test for player body collision
      bool test_player_contact = fixture_a.GetFilterData().groupIndex == -1;
      if (!test_player_contact && fixture_b.GetFilterData().groupIndex == -1)
      {
         ccMacros.CC_SWAP (ref fixture_a, ref fixture_b);
         test_player_contact = true;
      }

      // When the player's fixture has category bits 8, the contact is a player sensor contact
      // handled in the else branch, and it is no longer treated as a player body contact.
      bool test_player_sensor_contact = test_player_contact && fixture_a.GetFilterData().categoryBits == 8;
      test_player_contact = test_player_contact && !test_player_sensor_contact;

      if (test_player_contact)  // player can collide with anything
      {
         // Sensor bindings are read from the fixture's user data, while solid objects carry theirs
         // on the body.
         PhysicsSystemBinding sensorBinding = fixture_b.IsSensor() ? (PhysicsSystemBinding)fixture_b.GetUserData() : null;
         if (sensorBinding != null)
         {
            // Types 8 and 9 queue the enemy in the sensor and vision lists. The hide and hive
            // sensors are switched on directly instead of being queued.
            switch (sensorBinding.type)
            {
               case 8:
                  enemySensorContactList.Add((EnemyProtocol)sensorBinding.gameObject);
                  hasEnemySensorContacts = true;
                  break;
               case 9:
                  enemyVisionContactList.Add((EnemyProtocol)sensorBinding.gameObject);
                  hasEnemyVisionContacts = true;
                  break;
               case PhysicsSystemBindingType.HideSensor:
                  // hide sensor will auto include this sensor so no need to add it here
                  gameLayer_.hideSensor.activate();
                  break;
               case PhysicsSystemBindingType.HiveSensor:
                  gameLayer_.hiveSensor.activate();
                  break;
               default:
                  ccMacros.CCLOGWARN(string.Format("GameContactListener error, bee leader begin contact with sensor binding {0} not handled!",
                                                   sensorBinding.type));
                  break;
            }
         }
         else
         {
            // sensors don't need to test bodies
            gameLayer_.player.hasSolidContact = true;

            // This branch runs for non-sensor fixtures and also for sensors with no binding, so
            // both set hasSolidContact. Pickups are queued only if canBeConsumed, and projectiles
            // only if canHit, at the moment contact begins. Other binding types are ignored
            // without a warning.
            PhysicsSystemBinding binding = (PhysicsSystemBinding)fixture_b.GetBody().GetUserData();
            if (binding != null)
            {
               switch (binding.type)
               {
                  case 8:
                     enemyContactList.Add((EnemyProtocol)binding.gameObject);
                     hasEnemyContacts = true;
                     break;
                  case 7:
                     Pickup pickup = (Pickup)binding.gameObject;
                     if (pickup.canBeConsumed)
                     {
                        pickupContactList.Add(pickup);
                        hasPickupContacts = true;
                     }
                     break;
                  case PhysicsSystemBindingType.Projectile:
                     Projectile projectile = (Projectile)binding.gameObject;
                     if (projectile.canHit)
                     {
                        projectilePlayerContactList.Add(projectile);
                        hasProjectilePlayerContacts = true;
                     }
                     break;
               }
            }
         }
      }
      else
      {
         // intentionally mix body/sensor bindings together since contact listener is only called
         // for intersecting body/sensor, sensor/sensor not body x body
         PhysicsSystemBinding flowerBinding = test_player_sensor_contact ? (PhysicsSystemBinding)fixture_b.GetBody().GetUserData() : null;
         // flowerBinding stays null when this is not a player sensor contact, which sends the pair
         // to the projectile tests. A player sensor touching a body with no binding also falls
         // through to them.
         if (flowerBinding != null)  // all bodies can collide with player sensor
         {
             switch(flowerBinding.type) {
                case 4:
                   // An end queued earlier in the same pass is dropped here, so the level sees
                   // only the begin. flowerContactList gets one entry per begin, so a flower
                   // touched through several fixtures appears several times.
                   Flower flower = (Flower)flowerBinding.gameObject;

                   // begin
                   flowerBeginContactList.Add(flower);
                   hasFlowerBeginContacts = true;
                
                   // end
                   flowerEndContactList.Remove(flower);
                   hasFlowerEndContacts = flowerEndContactList.Count > 0;
                
                   // contacts
                   flowerContactList.Add(flower);
                   hasFlowerContacts = true;
                   break;
                default:
                   ccMacros.CCLOGWARN(string.Format("GameContactListener error, bee leader begin contact with body binding {0} not handled!",
                                                    flowerBinding.type));
                   break;
            }
         }
         else
         {
            // test for projectiles that can hit other objects
            // projectile hits step this projectiles contact method for each
            // contact it needs to handle for team iFF & physics behaviour
            if (fixture_a.GetFilterData().categoryBits == (ushort)ContactCategoryBits.CCB_PROJECTILE &&
                !fixture_b.IsSensor())
            {
               // A projectile fixture touching any non-sensor fixture is queued through its body
               // binding. Each side is tested separately, so when two projectiles hit each other
               // both are queued.
               PhysicsSystemBinding binding = (PhysicsSystemBinding)fixture_a.GetBody().GetUserData();
               if (binding != null)
               {
                  Projectile projectile = (Projectile)binding.gameObject;
                  if (projectile.canHit) {
                     projectileContactList.Add(projectile);
                     hasProjectileContacts = true;
                  }
               }
            }

            if (fixture_b.GetFilterData().categoryBits == (ushort)ContactCategoryBits.CCB_PROJECTILE &&
                !fixture_a.IsSensor())
            {
               PhysicsSystemBinding binding = (PhysicsSystemBinding)fixture_b.GetBody().GetUserData();
               if (binding != null)
               {
                  Projectile projectile = (Projectile)binding.gameObject;
                  if (projectile.canHit)
                  {
                     projectileContactList.Add(projectile);
                     hasProjectileContacts = true;
                  }
               }
            }
         }

      }
   }

   public override void EndContact (b2Contact contact)
   {
      b2Fixture fixture_a = contact.GetFixtureA();
      b2Fixture fixture_b = contact.GetFixtureB();
      
      // test for player body collision
      bool test_player_contact = fixture_a.GetFilterData().groupIndex == -1;
      // Player detection and swapping match BeginContact, so fixture_a is the player whenever
      // either side has group index -1.
      if (!test_player_contact && fixture_b.GetFilterData().groupIndex == -1)
      {
         ccMacros.CC_SWAP (ref fixture_a, ref fixture_b);
         test_player_contact = true;
      }
      
      bool test_player_sensor_contact = test_player_contact && fixture_a.GetFilterData().categoryBits == 8;
      test_player_contact = test_player_contact && !test_player_sensor_contact;

      if (test_player_contact)  // player can collide with anything
      {
         // Ending a player body contact only matters for sensors. Solid contacts are not undone
         // here, so this method never clears hasSolidContact.
         if (fixture_b.IsSensor())
         {
            PhysicsSystemBinding binding = (PhysicsSystemBinding)fixture_b.GetUserData();
            if (binding != null)
            {
               switch (binding.type)
               {
                  case 8:
                     // List.Remove drops a single occurrence, so an enemy that entered through two
                     // sensor fixtures stays listed until both contacts end.
                     enemySensorContactList.Remove((EnemyProtocol)binding.gameObject);
                     hasEnemySensorContacts = enemySensorContactList.Count > 0;
                     break;
                  case 9:
                     enemyVisionContactList.Remove((EnemyProtocol)binding.gameObject);
                     hasEnemyVisionContacts = enemyVisionContactList.Count > 0;
                     break;
                  case PhysicsSystemBindingType.HideSensor:
                     // hide sensor will auto remove this sensor so no need to remove it here
                     gameLayer_.hideSensor.deactivate();
                     break;
                  case PhysicsSystemBindingType.HiveSensor:
                     // At night this returns before deactivate, so the hive sensor stays active
                     // after the contact ends.
                     if (gameLayer_.level.TimeState == TimeState.Night)
                     {
                        // hive camera locked on at night, no need to check somehow activiated over night
                        return;
                     }
                     gameLayer_.hiveSensor.deactivate();
                     break;
                  default:
                     ccMacros.CCLOGWARN(string.Format("GameContactListener error, bee leader end contact with sensor binding {0} not handled!",
                                                      binding.type));
                     break;
               }
            }
         }
      }
      else
      {
         // intentionally mix body/sensor bindings together since contact listener is only called
         // for intersecting body/sensor, sensor/sensor not body x body
         if (test_player_sensor_contact)  // all bodies can collide with player sensor
         {
            // Flower ends mirror flower begins. The flower is queued for endPlayerFlowerContact,
            // any begin still pending from this pass is dropped, and one occurrence leaves
            // flowerContactList. hasFlowerContacts therefore stays true while another fixture of
            // that flower still overlaps.
            PhysicsSystemBinding binding = (PhysicsSystemBinding)fixture_b.GetBody().GetUserData();
             if (binding != null)
             {
                switch(binding.type) {
                   case 4:
                      Flower flower = (Flower)binding.gameObject;
                      
                      // contacts
                      flowerEndContactList.Add(flower);
                      hasFlowerEndContacts = true;
                      
                      // begin removal
                      flowerBeginContactList.Remove(flower);
                      hasFlowerBeginContacts = flowerBeginContactList.Count > 0;
                      
                      // end removal
                      flowerContactList.Remove (flower);
                      hasFlowerContacts = flowerContactList.Count > 0;
                      break;
                   default:
                      ccMacros.CCLOGWARN(string.Format("GameContactListener error, bee leader ended contact with body binding {0} not handled!",
                                                       binding.type));
                      break;
               }
            }
         }
      }
   }

   public override void PreSolve(b2Contact contact, ref b2Manifold oldManifold)
   {
      // management has been moved to a post solve
   }

   public override void PostSolve(b2Contact contact, ref Box2D.Dynamics.b2ContactImpulse impulse)
   {
      if (!postSolveEnabled) {
         return;
      }

      b2Fixture fixture_a = contact.GetFixtureA();
      b2Fixture fixture_b = contact.GetFixtureB();

      // Only bindings of type 7 or GameObject are treated as destructable. An object whose
      // CanBeDamaged is false is dropped, so it gains no impulse and is not queued.
      PhysicsSystemBinding binding_a = (PhysicsSystemBinding)fixture_a.GetBody().GetUserData();
      PhysicsSystemBinding binding_b = (PhysicsSystemBinding)fixture_b.GetBody().GetUserData();

      DestructableProtocol destructable_a = null;
      DestructableProtocol destructable_b = null;

      if (binding_a != null) {
         if (binding_a.type == 7 ||
             binding_a.type == PhysicsSystemBindingType.GameObject) {
            destructable_a = (DestructableProtocol)binding_a.gameObject;
            if (!destructable_a.CanBeDamaged) {
               destructable_a = null;
            }
         }
      }

      if (binding_b != null) {
         if (binding_b.type == 7 ||
             binding_b.type == PhysicsSystemBindingType.GameObject) {
            destructable_b = (DestructableProtocol)binding_b.gameObject;
            if (!destructable_b.CanBeDamaged) {
               destructable_b = null;
            }
         }
      }

      if (destructable_a != null || destructable_b != null)
      {
         float accumulatedImpulse = 0f;
         
         // Sums the normal impulse at each manifold point. With two points of 1.5 and 0.5, each
         // damageable side gains 2.0.
         for (int i = contact.GetManifold().pointCount - 1; i >= 0; --i)
         {
            accumulatedImpulse += impulse.normalImpulses[i];
         }
         
         if (destructable_a != null) {
            destructable_a.AccumulatedImpulse += accumulatedImpulse;
            // An object is queued again on every PostSolve call that reaches it, and its
            // AccumulatedImpulse is added to on each call. handleContacts runs the list through
            // ListExtension.unique before calling applyDamage.
            destructableImpulseContactList.Add(destructable_a);
         }
         if (destructable_b != null) {
            destructable_b.AccumulatedImpulse += accumulatedImpulse;
            destructableImpulseContactList.Add(destructable_b);
         }

         hasDestructableImpulseContacts = true;
      }
   }

   public override void handleContacts()
   {
      // Begins are reported to the level before ends. Neither flower list goes through
      // ListExtension.unique, so a flower queued twice is reported twice.
      if (hasFlowerBeginContacts)
      {
         foreach (Flower flower in flowerBeginContactList)
         {
            gameLayer_.level.beginPlayerFlowerContact(flower);
         }
      }
      if (hasFlowerEndContacts)
      {
         foreach (Flower flower in flowerEndContactList)
         {
            gameLayer_.level.endPlayerFlowerContact(flower);
         }
      }

      if (hasDestructableImpulseContacts)
      {
         // The list goes through ListExtension.unique first, and then each remaining entry gets
         // one applyDamage call.
         ListExtension.unique(destructableImpulseContactList);
         foreach (DestructableProtocol tDestructable in destructableImpulseContactList)
         {
            tDestructable.applyDamage();
         }
      }
      
      if (hasPickupContacts)
      {
         ListExtension.unique(pickupContactList);
         // Pickup and enemy handling is left to the player, which is called with no arguments once
         // the matching list has gone through ListExtension.unique.
         gameLayer_.player.handlePickupContacts();
      }

      if (hasEnemyContacts)
      {
         ListExtension.unique(enemyContactList);
         gameLayer_.player.handleEnemyContacts();
      }

      if (hasEnemySensorContacts)
      {
         // The sensor and vision lists are only passed through ListExtension.unique here. Nothing
         // in this method acts on them, and reset does not clear them.
         ListExtension.unique(enemySensorContactList);
      }

      if (hasEnemyVisionContacts)
      {
         ListExtension.unique(enemyVisionContactList);
      }

      if (hasProjectileContacts)
      {
         ListExtension.unique(projectileContactList);
      }
      if (hasProjectilePlayerContacts)
      {
         ListExtension.unique(projectilePlayerContactList);

         // remove duplicates from projectileContactList
         foreach (ProjectileProtocol projectile in projectilePlayerContactList) {
            ProjectileProtocol existent_projectile = projectileContactList.Find(p => p == projectile);
            if (existent_projectile != null) {
               projectileContactList.Remove(existent_projectile);
            }
         }
         // Recomputed because the removals above can empty the list. The loop below then reports
         // only projectiles that hit something other than the player, each with a null game
         // object.
         hasProjectileContacts = projectileContactList.Count > 0;

         gameLayer_.player.handleProjectileContacts();
      }
      if (hasProjectileContacts)
      {
         foreach (ProjectileProtocol projectile in projectileContactList)
         {
            projectile.contactGameObject(null);
         }
      }
   }
   
   public override void reset ()
   {
      // base.reset runs first. Each list is cleared only when its flag is set, and
      // flowerContactList, enemySensorContactList and enemyVisionContactList are not touched,
      // along with their flags.
      base.reset();
      
      if (hasFlowerBeginContacts)
      {
         flowerBeginContactList.Clear();
         hasFlowerBeginContacts = false;
      }
      if (hasFlowerEndContacts)
      {
         flowerEndContactList.Clear();
         hasFlowerEndContacts = false;
      }
      if (hasPickupContacts)
      {
         pickupContactList.Clear();
         hasPickupContacts = false;
      }
      if (hasDestructableImpulseContacts)
      {
         destructableImpulseContactList.Clear();
         hasDestructableImpulseContacts = false;
      }
      if (hasEnemyContacts)
      {
         enemyContactList.Clear();
         hasEnemyContacts = false;
      }
      if (hasProjectilePlayerContacts)
      {
         projectilePlayerContactList.Clear();
         hasProjectilePlayerContacts = false;
      }
      if (hasProjectileContacts)
      {
         projectileContactList.Clear();
         hasProjectileContacts = false;
      }
   }
}
