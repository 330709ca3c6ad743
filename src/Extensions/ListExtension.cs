/*
 * Adds an extension method, unique, that is callable on any List<T>; its body is empty, so a call
 * leaves the list as it was.
 */
using UnityEngine;
using System.Collections.Generic;
using Extensions;
using System.Security.Cryptography;

namespace Extensions
{
		public static class ListExtension
		{
				public static void unique<T> (this List<T> list)
				{
				}
		}
}
