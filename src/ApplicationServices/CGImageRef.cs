/*
 * Pairs a Unity texture with a path string, both stored as given.
 */
using System;
using UnityEngine;


namespace ApplicationServices {   
    public struct CGImageRef {
        public Texture2D texture;
        public String path;

        public CGImageRef(Texture2D texture, String path) {
            this.texture = texture;
            this.path = path;
        }
    }
}
