/*
 * Declares an object protocol and two enums that mirror search-path directories and domain masks.
 * The domain mask values are distinct powers of two, so they can be combined with bitwise OR.
 */
using System;
using UIKit;

namespace Foundation
{
	public interface NSObjectProtocol
	{
		string description();
		bool isKindOfClass(Type aClass);
		void performSelector(Action aSelector, float delay);
		object copy();
		void dealloc();   // added method for readability
	};

	public enum NSSearchPathDirectory
	{
		Application = 1,
		DemoApplication = 2,
		DeveloperApplication = 3,
		AdminApplication = 4,
		Library = 5,
		Developer = 6,
		User = 7,
		Documentation = 8,
		Document = 9,
		CoreService = 10,
		AutosavedInformation = 11,
		Desktop = 12,
		Caches = 13,
		ApplicationSupport = 14,
		Downloads = 15,
		InputMethods = 16,
		Movies = 17,
		Music = 18,
		Pictures = 19,
		PrinterDescription = 20,
		SharedPublic = 21,
		PreferencePanes = 22,
		/// <summary>
		/// The values jump from 22 to 99, so they are not contiguous and cannot serve as array
		/// indices.
		/// </summary>
		ItemReplacement = 99,
		AllApplications = 100,
		AllLibraries = 101
	}

	public enum NSSearchPathDomainMask
	{
		User = 1,
		Local = 2,
		Network = 4,
		System = 8,
		/// <summary>
		/// Sets the low sixteen bits, which include every other member of this enum.
		/// </summary>
		All = 0xffff
	}
}
