using System.Collections.Generic;
using UnityEngine;
using Foundation;

namespace Cocos2D
{
	public class CCTextureAtlas : NSObject
	{
		/// <summary>
		/// Count of quads in use; it can differ from quads_.Count because removeAllQuads and
		/// resizeCapacity change it without touching the list.
		/// </summary>
		protected int totalQuads_;
		protected int capacity_;
		protected List<ccV3F_C4B_T2F_Quad> quads_;
		protected List<ushort> indices_;
		protected CCTexture2D texture_;
		public int totalQuads {
			get {
				return totalQuads_;
			}
			private set {
				totalQuads_ = value;
			}
		}
		public int capacity {
			get {
				return capacity_;
			}
			private set {
				capacity_ = value;
			}
		}
		public CCTexture2D texture {
			get { return texture_; }
			set { texture_ = value; }
		}
		
		public List<ccV3F_C4B_T2F_Quad>	quads {
			get { return quads_; }
			set { quads_ = value; }
		}
		
		/// <summary>
		/// Returns the atlas even when the file cannot be loaded; then quads_ and indices_ stay
		/// unset and later calls on them throw.
		/// </summary>
		public static CCTextureAtlas textureAtlasWithFile(string file, int n)
		{
			CCTextureAtlas atlas = new CCTextureAtlas();
			atlas.initWithFile(file, n);
			return atlas;
		}
		
		public static CCTextureAtlas textureAtlasWithTexture(CCTexture2D tex, int n)
		{
			CCTextureAtlas atlas = new CCTextureAtlas();
			atlas.initWithTexture(tex, n);
			return atlas;
		}
		internal void initWithFile(string file, int n)
		{
			// shared texture cache
			CCTexture2D tex = CCTextureCache.sharedTextureCache().addImage(file);
			
			if (tex != null)
				initWithTexture(tex, n);
			else
				ccMacros.CCLOG(string.Format("cocos2d: Could not open file: {0}", file));
		}
		
		internal void initWithTexture(CCTexture2D tex, int n)
		{		
			// Capacity only presizes the lists; they start empty, so indexed writes need existing
			// elements.
			capacity = n;
			
			totalQuads = 0;
			this.texture = tex;
			
			// make the list sized as much as capacity
			quads_ = new List<ccV3F_C4B_T2F_Quad>(capacity);
			indices_ = new List<ushort>(capacity);
			
			// Cannot throw memory exceptions, since .net "brilliantely" catches C# exceptions and re-throws them as SystemExceptions.
		    if (quads_ == null && indices_ != null)
			{
				ccMacros.CCLOGWARN("cocos2d: CCTextureAtlas: not enough memory");
				if (quads_ != null) quads_ = null;
				if (indices_ != null) indices_ = null;
				return; 
			}
		}
		
		public override string description()
		{
			return string.Format("<{0} = {1} | totalQuads =  {2}>", typeof(CCTextureAtlas), this, totalQuads);
		}
		
		public override void dealloc()
		{
			ccMacros.CCLOG(string.Format("cocos2d: deallocing {0}", this));
			
			quads_ = null;
			indices_ = null;
			
			base.dealloc();
		}
		
		/// <summary>
		/// Writes six indices per quad (0,1,2 then 3,2,1 in slots 3..5), e.g. quad 2 gives
		/// 8,9,10,11,10,9. The list is first padded to capacity*6 elements, since indexer assignment
		/// does not grow a List.
		/// </summary>
		public void setupIndices()
		{
			while (indices_.Count < capacity * 6)
				indices_.Add(0);
			for (int i=0; i < capacity;i++)
			{
				indices_[i*6+0] = (ushort) (i*4+0);
				indices_[i*6+1] = (ushort) (i*4+1);
				indices_[i*6+2] = (ushort) (i*4+2);
				indices_[i*6+5] = (ushort) (i*4+1);
				indices_[i*6+4] = (ushort) (i*4+2);
				// Index values are vertex numbers i*4+k cast to ushort, so they wrap once capacity
				// passes 16384 quads.
				indices_[i*6+3] = (ushort) (i*4+3);
			}
		}
		
		/// <summary>
		/// Grows totalQuads to cover n, e.g. n=4 with totalQuads 2 gives 5; missing slots up to n
		/// are filled with null first.
		/// </summary>
		public void updateQuad(ccV3F_C4B_T2F_Quad quad, int n)
		{
			totalQuads = Mathf.Max(n+1, totalQuads);
			while (quads_.Count <= n)
				quads_.Add(null);
			quads_[n] = quad;
		}
		
		public void insertQuad(ccV3F_C4B_T2F_Quad quad, uint index)
		{
			totalQuads++;
			quads_.Insert((int) index, quad);
		}
		
		/// <summary>
		/// The first amount quads of the array are inserted, and totalQuads grows by as many.
		/// </summary>
		public void insertQuads(ccV3F_C4B_T2F_Quad[] quads, int index, int amount)
		{
			totalQuads += amount;
			quads_.InsertRange(index, new System.ArraySegment<ccV3F_C4B_T2F_Quad>(quads, 0, amount));
		}
		
		/// <summary>
		/// Does not change totalQuads. Remove deletes the first equal entry, which is oldIndex only
		/// if no earlier entry is equal.
		/// </summary>
		public void insertQuadFromIndex(int oldIndex, int newIndex)
		{
			if (oldIndex == newIndex)
				return;
			
			ccV3F_C4B_T2F_Quad ob = quads_[oldIndex];
			quads_.Remove(ob);
			quads_.Insert(newIndex, ob);			
		}
		
		/// <summary>
		/// newIndex refers to the list after the range is taken out, e.g. moving 2 quads from 0 to
		/// 3 in a list of 6 lands them at positions 3 and 4.
		/// </summary>
		public void moveQuadsFromIndex(int oldIndex, int amount, int newIndex)
		{
			if (oldIndex == newIndex)
				return;
			
			List<ccV3F_C4B_T2F_Quad> values = quads_.GetRange(oldIndex, amount);
			quads_.RemoveRange(oldIndex, amount);
			quads_.InsertRange(newIndex, values);
		}
		
		public void removeQuadAtIndex(int index)
		{
			quads_.RemoveAt(index);
			totalQuads--;
		}
		
		public void removeQuadsAtIndex(int index, int amount)
		{
			totalQuads = totalQuads - amount;
			quads_.RemoveRange(index, amount);
		}
		
		/// <summary>
		/// Only the counter is reset; the stored quads stay in the list.
		/// </summary>
		public void removeAllQuads()
		{
			totalQuads = 0;
		}
		
		/// <summary>
		/// Always returns true. totalQuads is clamped to the new size, e.g. 10 quads resized to 6
		/// leaves 6, and the lists are trimmed before List.Capacity is lowered, since it cannot go
		/// below the current element count.
		/// </summary>
		public bool resizeCapacity(int newCapacity)
		{
			if (newCapacity == capacity)
				return true;
			
			totalQuads = Mathf.Min(totalQuads, newCapacity);
			capacity = newCapacity;

			if (quads_.Count > capacity)
				quads_.RemoveRange(capacity, quads_.Count - capacity);
			quads_.Capacity = capacity;
			if (indices_.Count > capacity * 6)
				indices_.RemoveRange(capacity * 6, indices_.Count - capacity * 6);
			indices_.Capacity = capacity * 6;

			setupIndices();
			return true;
		}
		
		/// <summary>
		/// Overwrites existing slots with null, so index+amount must not exceed quads_.Count.
		/// </summary>
		public void fillWithEmptyQuadsFromIndex(int index, int amount)
		{
			ccV3F_C4B_T2F_Quad q = null;
			int count = index + amount;
			for (int i = index; i < count; i++)
			{
				quads_[i] = q;
			}
		}
		
		public void increaseTotalQuadsWith(int amount)
		{
			totalQuads += amount;
		}
		
		/// <summary>
		/// Takes the totalQuads-index items from index onward.
		/// </summary>
		public void moveQuadsFromIndex(int index, int newIndex)
		{
			List<ccV3F_C4B_T2F_Quad> movedQuads = quads_.GetRange(index, totalQuads-index);
			quads_.RemoveRange(index, movedQuads.Count);
			quads.InsertRange(newIndex, movedQuads);
		}
	}
}
