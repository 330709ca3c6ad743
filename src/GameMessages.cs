/*
 * Keeps one stack of up to six messages for a single target. The stack is a doubly linked list
 * through each message's ParentMessage and ChildMessage, with queue_ as head and queueEnd_ as
 * tail; messages_ holds the members and gives the count. The add methods show a message and link
 * it at the front or back, evicting the tail when six are held. update_Rotation drives each
 * message every frame and unlinks any that have hidden themselves. Owner records which stack holds
 * a message, and removeMessage and clearQueue both reset it.
 */
using System.Collections;
using System.Collections.Generic;
using Cocos2D;
using Foundation;
using UnityEngine;

public class GameMessages : NSObject 
{
    protected GameMessagePositionProtocol target_;
    
    protected NSArray messages_;
    
    protected GameMessage queue_;
    protected GameMessage queueEnd_;

    public GameMessages(GameMessagePositionProtocol target)
    {
        target_ = target;
        messages_ = NSArray.arrayWithCapacity(6);
    }
    
    public GameMessagePositionProtocol Target { get { return target_; } set { target_ = value; } }
    public GameMessage Queue    { get { return queue_; } }
    public GameMessage QueueEnd { get { return queueEnd_; } }



    #region Game Messages Interaction
    
    public void update_Rotation(float dt, float rotation)   
    { 
        GameMessage message = queue_;
        
        while (message != null)
        {
            // The child is read first because removeMessage clears ChildMessage, which would
            // otherwise end the walk early.
            GameMessage child = message.ChildMessage;
            
            message.updateRotation(dt, rotation);	
            
            if (!message.visible())
                removeMessage(message);
            
            message = child;
        }
    }	
    
    
    public void addMessageToFrontOfQueue_ShowForTimeValueText(GameMessage message, float secs, string valueText)                         
    { 
        message.showFor_TimeValueText(secs, valueText);
        addMessageToQueue_AtFront(message, true);
    }
    
    public void addMessageToFrontOfQueue_ShowForTimeValue(GameMessage message, float secs, int value)           
    { 
        message.show_ForTimeValue(secs, value);
        addMessageToQueue_AtFront(message, true);
    }
    
    public void addMessageToFrontOfQueue_ShowForTime(GameMessage message, float secs)             
    { 
        message.show_ForTime(secs);
        addMessageToQueue_AtFront(message, true);
    }
    
    public void addMessageToFrontOfQueue(GameMessage message)       
    {
        addMessageToQueue_AtFront(message, true);
    }
    
    public void addMessageToEndOfQueue_ShowForTimeValueText(GameMessage message, float secs, string valueText)                         
    { 
        message.showFor_TimeValueText(secs, valueText);
        addMessageToQueue_AtFront(message, false);
    }
    
    public void addMessageToEndOfQueue_ShowForTimeValue(GameMessage message, float secs, int value)           
    { 
        message.show_ForTimeValue(secs, value);
        addMessageToQueue_AtFront(message, false);
    }
    
    public void addMessageToEndOfQueue_ShowForTime(GameMessage message, float secs)             
    { 
        message.show_ForTime(secs);
        addMessageToQueue_AtFront(message, false);
    }
    
    public void addMessageToEndOfQueue(GameMessage message)       
    {
        addMessageToQueue_AtFront(message, false);
    }
    
    
    public void addMessageToQueue_AtFront(GameMessage message, bool atFront)
    {
        // A message already in this stack is moved to the front even when atFront is false, and
        // nothing else is changed.
        if (message.Owner == this)
        {
            if (message != queue_)
                moveMessageToFrontOfQueue(message);

            return;
        }	
        
        // At six messages the tail is dropped to make room.
        if (messages_.count() == 6)
            removeMessage(queueEnd_);
        
        messages_.addObject(message);
        
        // A message still owned by another stack is unlinked from that stack first.
        if (message.Owner != null)
            message.Owner.removeMessage(message);
        
        message.Owner = this;
        message.setVisible(true, true);
        message.Target = target_;
        if (message.parent == null)
            BeeLeaderGameLayer.currentGameLayer().messagesHolder.addChild(message);
        
        if (atFront)
        {
            if (queue_ != null)
            {
                message.ChildMessage = queue_;
                // Setting the old head's ParentMessage makes it follow the new message and, if it
                // respects stacking, shrink to 0.8 of the new head's scale.
                queue_.ParentMessage = message;
                queue_ = message;
            }
            else
            {
                queue_ = message;
                queueEnd_ = message;
            }
        }
        else
        {
            if (queue_ != null)
            {
                queueEnd_.ChildMessage = message;
                message.ParentMessage = queueEnd_;
                queueEnd_ = message;
            }
            else
            {
                queue_ = message;
                queueEnd_ = message;
            }
        }
        
        
        
        // Walks from tail to head, setting each holder's depth to 0, -3000, -6000 and so on; with
        // three messages the tail gets 0 and the head -6000.
        GameMessage tempObj = queueEnd_;
        int i = 0;
        while (tempObj != null)
        {
            tempObj.transform.parent.localPosition = new Vector3(tempObj.transform.parent.localPosition.x, tempObj.transform.parent.localPosition.y, 0 - 3000 * i++ );

            tempObj = tempObj.ParentMessage;
        }
    }
    
    public void removeMessage(GameMessage message)                      
    {
        if (message.Owner != this)
            return;
        
        
        // Neighbours are relinked before the message's own links are cleared; the child inherits
        // the removed message's parent, so removing the head makes its child the new head at full
        // scale.
        if (message == queueEnd_)   queueEnd_ = message.ParentMessage;
        
        if (message == queue_)      
        {
            queue_ = message.ChildMessage;
        }
        else if (message.ParentMessage != null) 
        {
            message.ParentMessage.ChildMessage = message.ChildMessage;
        }
        
        if (message.ChildMessage != null) 
        {
            message.ChildMessage.ParentMessage = message.ParentMessage;
            message.ChildMessage = null;
        }
        
        
        
        // ParentMessage is cleared while Owner is still set, so the setter takes its owner branch
        // and the message reverts to the owner's target at scale 1 and opacity 255.
        message.ParentMessage = null;
        message.Owner = null;
        message.setVisible(false, true);
        
        message.removeFromParentAndCleanup(false);
        
        messages_.removeObject(message);
    }
    
    public void moveMessageToFrontOfQueue(GameMessage message)          
    {
        if (message == queue_)  return;
        
        // A message that belongs to another stack, or to none, goes through the normal add path
        // instead.
        if (message.Owner != this)  {  addMessageToFrontOfQueue(message); return;  } 
        
        
        
        
        if (message == queueEnd_)   queueEnd_ = message.ParentMessage;
        
        if (message.ParentMessage != null) message.ParentMessage.ChildMessage = message.ChildMessage;
        if (message.ChildMessage != null)
        {
            message.ChildMessage.ParentMessage = message.ParentMessage;
            message.ChildMessage = null;
        }
        
        
        
        message.ParentMessage = null;
        message.ChildMessage = queue_;
        
        // queue_ is not null here because the message is owned and is not the head; the old head
        // then follows the moved message.
        queue_.ParentMessage = message;
        queue_ = message;
    }
    

    public void clearQueue()                                            
    {
        if (queue_ == null) return;
        
        GameMessage message = queue_;
        
        while (message != null)
        {
            GameMessage child = message.ChildMessage;
            
            // As in removeMessage, ParentMessage is cleared while Owner is still set, so each
            // message falls back to the owner's target; messages are detached here but not hidden.
            message.ChildMessage = null;
            message.ParentMessage = null;
            message.Owner = null;
            message.removeFromParentAndCleanup(false);
            
            messages_.removeObject(message);
            
            message = child;
        }
        
        queue_ = queueEnd_ = null;  // entire queue removed
    }
    #endregion




}
