/*
 * Builds the matching game-object subclass from a level-data dictionary by reading its integer
 * "type" and passing the dictionary to BLGameObject.InstantiateWithGameData. GameObjects range
 * checks pick the broad category first. Enemy codes are then split by exact value into concrete
 * classes, and codes outside every range go to a switch of individual codes. setupFactory and
 * cleanupFactory only forward to BLGameObject. A missing type or an unsupported code logs a
 * warning and returns null.
 */
using Cocos2D;

using Foundation;

public class GameObjectFactory : NSObject
{
	public GameObjectFactory ()
	{
	}
	
	public static void setupFactory()
	{
		BLGameObject.setupGameObjects();
	}
	
	public static void cleanupFactory()
	{
		BLGameObject.cleanupGameObjects();
	}
	
	public static BLGameObject gameObjectWithGameData(NSDictionary gameObjectGameData)
	{
		object objectType = gameObjectGameData.objectForKey("type");
		if(objectType != null)
		{
			int type = objectType.intValue();
			if(GameObjects.IS_FLOWER(type)){
				return BLGameObject.InstantiateWithGameData<Flower>(gameObjectGameData);
			}else if(GameObjects.IS_PICKUP(type)){
				return BLGameObject.InstantiateWithGameData<Pickup>(gameObjectGameData);
			}else if(GameObjects.IS_DESTRUCTABLE(type)){
				return BLGameObject.InstantiateWithGameData<Destructable>(gameObjectGameData);
			}else if(GameObjects.IS_DYNAMIC(type)){
				return BLGameObject.InstantiateWithGameData<Dynamic>(gameObjectGameData);
			}else if(GameObjects.IS_STRUCTURE(type)){
				// Every structure code maps to the same class; the switch has only a default.
				switch(type){
				default:
					return BLGameObject.InstantiateWithGameData<Structure>(gameObjectGameData);
				}
			}else if(GameObjects.IS_EMITTER(type)){
				return BLGameObject.InstantiateWithGameData<Emitter>(gameObjectGameData);
			}else if(GameObjects.IS_ANIMATION(type)){
				return BLGameObject.InstantiateWithGameData<BLAnimation>(gameObjectGameData);
			}else if(GameObjects.IS_PROJECTILE(type)){
				return BLGameObject.InstantiateWithGameData<Projectile>(gameObjectGameData);
			}else if(GameObjects.IS_ENEMY(type)){
				// Only the codes listed here are built. Other codes from 200 to 299 leave the
				// switch and reach the unsupported-type warning; e.g. 218 returns null while 209
				// yields a SteamCloud.
				switch(type){
				case 200:
				case 201:
				case 202:
				case 203:
				case 204:
				case 205:
				case 206:
				case 207:
				case 208:
				case 210:
				case 211:
				case 212:
				case 217:
					return BLGameObject.InstantiateWithGameData<Cloud>(gameObjectGameData);
				case 213:
				case 214:
				case 215:
					return BLGameObject.InstantiateWithGameData<Cloud>(gameObjectGameData);
				case 209:
				case 216:
					return BLGameObject.InstantiateWithGameData<SteamCloud>(gameObjectGameData);
				case 220:
				case 221:
				case 222:
				case 223:
				case 224:
				case 225:
				case 226:
				case 227:
				case 228:
				case 229:
					return BLGameObject.InstantiateWithGameData<Bird>(gameObjectGameData);
				case 245:
				case 246:
				case 247:
					return BLGameObject.InstantiateWithGameData<Bird>(gameObjectGameData);
				case 230:
				case 231:
				case 232:
				case 233:
				case 234:
				case 235:
				case 236:
				case 237:
				case 238:
				case 239:
				case 260:
				case 261:
				case 262:
				case 263:
					return BLGameObject.InstantiateWithGameData<GroundEnemy>(gameObjectGameData);
				case 265:
					return BLGameObject.InstantiateWithGameData<RoboCam>(gameObjectGameData);
				case 240:
				case 241:
					return BLGameObject.InstantiateWithGameData<Hunter>(gameObjectGameData);
				case 250:
				case 251:
					return BLGameObject.InstantiateWithGameData<Cloud>(gameObjectGameData);
				case 252:
				case 253:
				case 254:
					return BLGameObject.InstantiateWithGameData<Bird>(gameObjectGameData);
				}
			}else{
				// Reached for codes in no range: 0, negatives, 900 to 999, and 1000 upward. Listed
				// codes map to specific classes; e.g. 1008 gives a Cart, while 1012 falls through
				// to the warning.
				switch(type){
				case 1000:
					return BLGameObject.InstantiateWithGameData<Hive>(gameObjectGameData);
				case 1001:
				case 1004:
					return BLGameObject.InstantiateWithGameData<Rotator>(gameObjectGameData);
				case 1002:
				case 1008:
				case 1009:
					return BLGameObject.InstantiateWithGameData<Cart>(gameObjectGameData);
				case 1003:
					return BLGameObject.InstantiateWithGameData<Crane>(gameObjectGameData);
				case 1007:
					return BLGameObject.InstantiateWithGameData<Raft>(gameObjectGameData);
				case 1005:
					return BLGameObject.InstantiateWithGameData<Balloon>(gameObjectGameData);
				case 1006:
					return BLGameObject.InstantiateWithGameData<Rooster>(gameObjectGameData);
				case 1010:
					return BLGameObject.InstantiateWithGameData<Wheel>(gameObjectGameData);
				case 1011:
					return BLGameObject.InstantiateWithGameData<BigBen>(gameObjectGameData);
				case 1050:
				case 1051:
					return BLGameObject.InstantiateWithGameData<Rotator>(gameObjectGameData);
				case 1052:
					return BLGameObject.InstantiateWithGameData<Cart>(gameObjectGameData);
				}
			}
			ccMacros.CCLOGWARN("GameObjectFactory type %i not supported, could not be created!", type);
			return null;
		}
		// Reached when the dictionary has no "type" key.
		ccMacros.CCLOGWARN("GameObjectFactory type not found in game data, could not be created!");
		return null;
	}
}
