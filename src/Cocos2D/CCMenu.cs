/*
 * Builds a touch-driven menu from cocos2d-style nodes inside Unity, with items that run a callback
 * when tapped. CCMenu centres itself on the screen, adds each item as a child, and registers as a
 * targeted touch delegate. A touch goes Waiting to TrackingTouch in ccTouchBegan; ccTouchMoved
 * swaps the highlighted item; ccTouchEnded or ccTouchCancelled returns to Waiting. Items report
 * selected and unselected states, and CCMenuItemSprite shows its normal, selected or disabled
 * image to match them.
 */
using System;
using UnityEngine;
using UIKit;
using ApplicationServices;
using Foundation;

namespace Cocos2D
{
	public class CCMenu : CCLayer, CCRGBAProtocol
	{
		/// <summary>
		/// Handed to the touch dispatcher when the menu registers, together with swallowing
		/// enabled.
		/// </summary>
		const int kCCMenuHandlerPriority = -128;
		// Touch state
		enum tCCMenuState
		{
			Waiting,
			TrackingTouch
		}

		[SerializeField]
		tCCMenuState	state_;

		[SerializeField]
		CCMenuItem	selectedItem_;

		[SerializeField]
		byte				opacity_;

		[SerializeField]
		ccColor3B		color_;

		[SerializeField]
		bool				enabled_;

		/// <summary>
		/// Setting this also sets the Unity Behaviour flag, so the component and the menu's own
		/// flag stay the same.
		/// </summary>
		public bool enabled {
			get {
				return enabled_;
			}
			set {
				((Behaviour)this).enabled = value;
				enabled_ = value;
			}
		}

		public static CCMenu menuWithItems (params CCMenuItem[] items)
		{
			// message originally used variable parameter lists, translated as params array
			return menuWithArray(NSArray.arrayWithObjects(items));
		}

		public static CCMenu menuWithArray (NSArray arrayOfItems)
		{
			// Creation always goes through initWithArray, so every factory-built menu starts
			// enabled, centred and in the Waiting state.
			var ret = GameObjectExtension.Instantiate<CCMenu> (false);
			ret.initWithArray (arrayOfItems);
			return ret;
		}
		
		protected virtual void initWithArray (NSArray arrayOfItems)
		{
			isTouchEnabled = true;
			enabled_ = true;
			// menu in the center of the screen
			var s = CCDirector.sharedDirector ().winSize();
			
			ignoreAnchorPointForPosition = true;
			anchorPoint = CGPointExtension.ccp(0.5f, 0.5f);
			
			setContentSize (s);
			// With the anchor point ignored and the content size equal to the window, placing the
			// centre at half the window size makes the menu cover the whole screen; for a 480x320
			// window the position is (240,160).
			position = CGPointExtension.ccp( s.width/2, s.height/2);
			int z=0;
			
			// Items get z orders 0, 1, 2 in array order, so later items draw above earlier ones.
			foreach (CCMenuItem item in arrayOfItems) {
				addChild(item,z);
				z++;
			}
			
			selectedItem_ = null;
			state_ = tCCMenuState.Waiting;			
		}

		public override void dealloc ()
		{
			base.dealloc();
		}	

		void addChild (CCMenuItem child, int z, int aTag)
		{
			base.addChild(	child, z, aTag);
		}
		
		// Override addChild: and others to add menu items
		public override void addChild(CCNode child, int z, int aTag)
		{
			if(child is CCMenuItem) {
				addChild(child as CCMenuItem, z, aTag);
			} else {
				base.addChild(child, z, aTag);
			}
		}
		
		public override void onExit ()
		{
			// If the node leaves the scene mid-touch, the highlighted item is cleared and the
			// state reset; otherwise the menu would stay in TrackingTouch and ccTouchBegan would
			// reject every later touch.
			if (state_ == tCCMenuState.TrackingTouch) {
				if (selectedItem_ != null) {
					selectedItem_.unselected();
				}
				state_ = tCCMenuState.Waiting;
				selectedItem_ = null;
			}
			base.onExit();
		}  

		// Menu should only be concerned with touch events, not mouse.
		protected override void registerWithTouchDispatcher ()
		{
			CCDirectorIOS director = CCDirector.sharedDirector();
			director.touchDispatcher().addTargetedDelegate(this,kCCMenuHandlerPriority, true);
		}

		/// <summary>
		/// Returns the first visible, enabled child whose bounds hold the touch, or null if none
		/// does; children are checked in list order.
		/// </summary>
		protected virtual CCMenuItem itemForTouch (UITouch touch)
		{
			Vector2 touchLocation = touch.locationInView(touch.view);
			// The UIKit view location is converted to GL coordinates before hit testing.
			touchLocation = CCDirector.sharedDirector().convertToGL(touchLocation);
			
			foreach (CCMenuItem item in this.children) {
				if (item.visible() && item.enabled) {
					Vector2 local = item.convertToNodeSpace(touchLocation);
					
					var r  = item.rect();
					// convertToNodeSpace gives coordinates relative to the item's own origin, so
					// only the rect's size matters; for a 100x40 item a local point (50,20) is
					// inside and (120,20) is not.
					r.x = r.y = 0;
					
					if( CGGeometry.CGRectContainsPoint( r, local ) )
						return item;
				}				
			}
			return null;
		}
		
		public override bool ccTouchBegan (UITouch touch, UIEvent ev)
		{
			// menu is visible and enabled
			if (state_ != tCCMenuState.Waiting || !visible() || !enabled_) {
				return false;
			}
			
			// every ancestor has to be visible
			for (CCNode c = this.parent; c != null; c = c.parent)
			{
				if (!c.visible())
					return false;
			}

			selectedItem_ = this.itemForTouch(touch);
			if (selectedItem_) {
				selectedItem_.selected();
				state_ = tCCMenuState.TrackingTouch;
				// Returning true claims this touch, so the menu goes on to get its moved, ended
				// and cancelled events.
				return true;
			}
			return false;
		}
		
		public override void ccTouchEnded (UITouch touch, UIEvent ev)
		{
			if (selectedItem_ != null) {
				selectedItem_.unselected();
				// The item is unselected before its callback runs. If the finger was dragged off
				// every item, ccTouchMoved has already set selectedItem_ to null and nothing is
				// activated.
				selectedItem_.activate();
			}
			state_ = tCCMenuState.Waiting;
		}
		
		public override void ccTouchCancelled (UITouch touch, UIEvent ev)
		{
			if (selectedItem_ != null) {
				selectedItem_.unselected();
			}
			state_ = tCCMenuState.Waiting;
		}
		
		public override void ccTouchMoved (UITouch touch, UIEvent ev)
		{
			var currentItem = itemForTouch(touch);
			// Moving from one item to another, or off all items, switches the highlight so that at
			// most one item shows as selected.
			if (currentItem != selectedItem_) {
				if (selectedItem_ != null) {
					selectedItem_.unselected();
				}
				selectedItem_ = currentItem;
				if (selectedItem_ != null) {
					selectedItem_.selected();
				}
			}
		}

		#region CCRGBAProtocol

		public  ccColor3B color {
			get {
				return color_;
			}		
			// Every child must implement CCRGBAProtocol, since the foreach casts each child to it.
			set {
				color_ = value;
				// children have to be enabled individually
				foreach(CCRGBAProtocol protocol_ in children)
				{
					// and this is why we cannot have separate color and opacity fields here.
					protocol_.color = color_;
				}
			}
		}

		public byte opacity {
			get {
				return opacity_;
			}
			set {
				
				opacity_ = value;
				// children have to be enabled individually
				foreach(CCRGBAProtocol protocol_ in children)
				{
					// same issue as above.
					protocol_.opacity = opacity_;
				}
			}			
		}

		#endregion

	}

	public class CCMenuItem : CCNode
	{
		public delegate void block (object target);
		
		block block_;
		
		bool   isEnabled_;
		
		bool   isSelected_;

		public bool isSelected
		{
			get {
				return isSelected_;
			}

			private set {
				isSelected_ = value;
			}
		}		

		public virtual bool enabled {
			get {
				return isEnabled_;
			}
			set {
				((Behaviour)this).enabled = value;
				isEnabled_ = value;
			}
		}
			
		/// <summary>
		/// A null block leaves block_ as it was, so activate then does nothing.
		/// </summary>
		protected void initWithBlock(block block)
		{
			if (block != null) {
				block_ = block;
			}
			
			anchorPoint = CGPointExtension.ccp(0.5f, 0.5f);
			
			isEnabled_ = true;
			isSelected_ = false;
		}

		public override void dealloc ()
		{
			base.dealloc();
		}
	
		public override void cleanup ()
		{
			// Dropping the callback here makes any later activate a no-op.
			block_ = null;
			
			base.cleanup ();
		}
		
		/// <summary>
		/// Returns the item's bounds in its parent's space from position, content size and anchor:
		/// position (200,100), size 100x40 and anchor (0.5,0.5) give x=150, y=80, 100x40.
		/// </summary>
		public virtual Rect rect ()
		{
			return CGGeometry.CGRectMake( position.x - contentSize_.width * anchorPoint.x,
			                             position.y - contentSize_.height * anchorPoint.y,
			                             contentSize_.width, contentSize_.height);
		}

		public void activate ()
		{
			// A disabled item or one without a callback ignores activation.
			if(enabled && block_ != null)
			{
				block_(this);
			}
		}		

		public virtual void selected ()
		{
			isSelected_ = true;
		}
		
		public virtual void unselected ()
		{
			isSelected_ = false;
		}		
	}

	public class CCMenuItemSprite : CCMenuItem, CCRGBAProtocol
	{
		protected CCRGBAProtocol normalImage_;

		protected CCRGBAProtocol selectedImage_;

		protected CCRGBAProtocol disabledImage_;

		#region Enabled

		/// <summary>
		/// Only the setter is overridden; the getter comes from CCMenuItem. Images are refreshed
		/// only when the value actually changes.
		/// </summary>
		public override bool enabled {
			set {
				if(enabled != value) {
					base.enabled = value;
					updateImagesVisibility();
				}
			}
		}
		#endregion
		#region Images
		public virtual CCRGBAProtocol normalImage {
			get {
				return normalImage_;
			}
			set {
				if(value != this.normalImage_) {
					// Only CCNode values are attached as children, with the anchor at (0,0) so the
					// image's lower-left corner sits on the item's origin. The previous image is
					// removed with cleanup. Any other value is stored but not added.
					if( value is CCNode ) {
						var normal = value as CCNode;
						var previous = normalImage as CCNode;
						normal.anchorPoint = CGPointExtension.ccp(0, 0);
						removeChild(previous, true);
						
						addChild(normal);
					}
					normalImage_ = value;
					// The item's size follows the normal image, which sets the hit area that rect
					// and the menu's hit testing use.
					setContentSize(normalImage_.contentSize());
					updateImagesVisibility();
				}
			}
		}
		public virtual CCRGBAProtocol selectedImage {
			get {
				return selectedImage_;
			}
			set {
				if(value != selectedImage_) {
					if( value is CCNode ) {
						var image = value as CCNode;
						var previous = selectedImage as CCNode;
						image.anchorPoint = CGPointExtension.ccp(0, 0);
						removeChild(previous, true);
						
						addChild(image);
					}
					selectedImage_ = value;
					updateImagesVisibility();
				}
			}
		}
		public virtual CCRGBAProtocol disabledImage {
			get {
				return disabledImage_;
			}
			set {
				if(value != disabledImage_) {
					if( value is CCNode ) {
						var image = value as CCNode;
						var previous = disabledImage as CCNode;
						image.anchorPoint = CGPointExtension.ccp(0, 0);
						removeChild(previous, true);
						
						addChild(image);
					}
					disabledImage_ = value;
					updateImagesVisibility();
				}
			}
		}
		
		
		#endregion Images
		#region RGBAProtocol
		/// <summary>
		/// Reads from the normal image only and writes to all three images; normalImage_ must be
		/// set before either accessor is used.
		/// </summary>
		public byte opacity {
			get {
				return normalImage_.opacity;
			}
			set {
				normalImage_.opacity = value;
				if (selectedImage_ != null) {
					selectedImage_.opacity = value;
				}
				if (disabledImage_ != null) {
					disabledImage_.opacity = value;
				}
			}
		}
		public ccColor3B color {
			get {
				return normalImage_.color;
			}
			set {
				normalImage_.color = value;
				if (selectedImage_ != null) {
					selectedImage_.color = value;
				}
				if (disabledImage_ != null) {
					disabledImage_.color  = value;
				}
			}
		}
		#endregion RGBAProtocol
		
		public static CCMenuItem itemWithNormalSprite (CCRGBAProtocol normalSprite, CCRGBAProtocol selectedSprite, object target, Action<object> selector)
		{
			return itemWithNormalSprite (normalSprite, selectedSprite, null, target, selector);
		}

		public static CCMenuItem itemWithNormalSprite (CCRGBAProtocol normalSprite, CCRGBAProtocol selectedSprite, CCRGBAProtocol disabledSprite, object target, Action<object> selector)
		{
			var ret = GameObjectExtension.Instantiate<CCMenuItemSprite> (false);
			ret.initWithNormalSprite(normalSprite, selectedSprite, disabledSprite, target, selector);
			return ret;
		}

		protected void initWithNormalSprite (CCRGBAProtocol normalSprite, CCRGBAProtocol selectedSprite,CCRGBAProtocol disabledSprite, object target, Action<object> selector)
		{
			// The selector is wrapped in a block, so when activated it gets the menu item itself
			// as its argument.
			initWithNormalSprite (normalSprite, selectedSprite, disabledSprite, new block ( (t) => { selector(t); }));
		}

		void initWithNormalSprite(CCRGBAProtocol normalSprite, CCRGBAProtocol selectedSprite,CCRGBAProtocol disabledSprite, block block)
		{
			initWithBlock(block);
			normalImage = normalSprite;
			selectedImage = selectedSprite;
			disabledImage = disabledSprite;
			
			// Assumes normalSprite is not null, since its content size is read directly.
			setContentSize(normalImage_.contentSize());
		}
		
		public override void selected()
		{
			base.selected();
			// With a selected image, only that image is shown; without one, the normal image stays
			// visible as the selected look.
			if (selectedImage != null){
				normalImage_.setVisible(false);
				selectedImage_.setVisible(true);
				if (disabledImage_ != null){
					disabledImage_.setVisible(false);
				}
			} else {
				normalImage_.setVisible(true);
				if (selectedImage_ != null){
					selectedImage_.setVisible(false);
				}
				if (disabledImage_ != null){
					disabledImage_.setVisible(false);
				}
			}
		}
		
		public override void unselected()
		{
			base.unselected();
			normalImage_.setVisible(true);
			if (selectedImage_ != null){
				selectedImage_.setVisible(false);
			}
			if (disabledImage_ != null){
				disabledImage_.setVisible(false);
			}
		}
		
		/// <summary>
		/// Enabled items show the normal image. A disabled item shows its disabled image if it has
		/// one, and otherwise falls back to the normal image. The selected image is hidden in all
		/// three cases.
		/// </summary>
		void updateImagesVisibility()
		{
			if (enabled) {
				if(normalImage_ != null) {
					normalImage_.setVisible(true);
				}
				if(selectedImage_ != null) {
					selectedImage_.setVisible(false);
				}
				if(disabledImage_ != null) {
					disabledImage_.setVisible(false);
				}
			} else {
				if (disabledImage != null){
					if(normalImage_ != null) {
						normalImage_.setVisible(false);
					}
					if(selectedImage_ != null) {
						selectedImage_.setVisible(false);
					}
					if(disabledImage_ != null) {
						disabledImage_.setVisible(true);
					}
				} else {
					if(normalImage_ != null) {
						normalImage_.setVisible(true);
					}
					if(selectedImage_ != null) {
						selectedImage_.setVisible(false);
					}
					if(disabledImage_ != null) {
						disabledImage_.setVisible(false);
					}
				}
			}
		}
	}
}
