/*
 * Extension methods give code that holds a CCRGBAProtocol access to CCNode visibility, content
 * size and node-space conversion. Each one casts the receiver to CCNode and forwards the call, so
 * the receiver must be a CCNode.
 */
using UnityEngine;
using ApplicationServices;

namespace Cocos2D
{
	public static class CCRGBAProtocolExtension
	{
		public static bool isVisible(this CCRGBAProtocol proto)
		{
			return (proto as CCNode).visible();
		}
		
		public static void setVisible( this CCRGBAProtocol proto, bool value)
		{
			(proto as CCNode).setVisible(value, true);
		}
		
		public static CGSize contentSize (this CCRGBAProtocol proto)
		{
			return (proto as CCNode).contentSize();
		}
		
		public static void setContentSize (this CCRGBAProtocol proto, CGSize value)
		{
			(proto as CCNode).setContentSize(value);
		}
		
		public static Vector2 convertToNodeSpace (this CCRGBAProtocol proto, Vector2 worldPoint)
		{
			return (proto as CCNode).convertToNodeSpace(worldPoint);
		}
	}
}
