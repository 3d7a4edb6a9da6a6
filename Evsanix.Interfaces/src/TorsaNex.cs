/*
 * Exposes integer constants of a bound Java class to C# through Android binding attributes,
 * covering orientation, camera facing and checksum selectors, plus a deprecated alias type that
 * reaches the same values.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Android.Views;
using Android.Graphics;
using Android.Hardware;
using Android.OS;
using Android.App;
using Java.Lang;

namespace Evsanix.Interfaces
{
	/// <summary>
	/// DoNotGenerateAcw=true binds this type to the Java class named here instead of generating a
	/// Java callable wrapper for it.
	/// </summary>
	[Register ("com/bridetor/torsanex/interfaces/TorsaNex", DoNotGenerateAcw=true)]
	public abstract class TorsaNex : Java.Lang.Object {

		/**
		* Constant for specifying portrait orientation.
		*/
		[Register ("ORIENTATION_PORTRAIT")]
		public const int OrientationPortrait = 1;

		/**
		* Constant for specifying landscape orientation.
		*/
		[Register ("ORIENTATION_LANDSCAPE")]
		public const int OrientationLandscape = 0;

		/**
		* Constant for specifying the camera facing the back - away from the user.
		*/
		[Register ("CAMERA_FACING_BACK")]
		public const int CameraFacingBack = 0;

		/**
		* Constant for specifying the camera facing the front - towards the user.
		*/
		[Register ("CAMERA_FACING_FRONT")]
		public const int CameraFacingFront = 1;

		/// <summary>
		/// Checksum selectors run 0 to 7 in declaration order, and these values overlap those used
		/// for orientation and facing, so a bare int does not show which group it belongs to.
		/// </summary>
		[Register ("CHECKSUM_NONE")]
		public const int ChecksumNone = 0;

		[Register ("CHECKSUM_MOD_10")]
		public const int ChecksumMod10 = 1;

		[Register ("CHECKSUM_MOD_11")]
		public const int ChecksumMod11 = 2;

		[Register ("CHECKSUM_MOD_1010")]
		public const int ChecksumMod1010 = 3;

		[Register ("CHECKSUM_MOD_1110")]
		public const int ChecksumMod1110 = 4;

		[Register ("CHECKSUM_MOD_103")]
		public const int ChecksumMod103 = 5;

		[Register ("CHECKSUM_MOD_47")]
		public const int ChecksumMod47 = 6;

		[Register ("CHECKSUM_MOD_43")]
		public const int ChecksumMod43 = 7;

		/// <summary>
		/// The internal constructor stops code outside this assembly from deriving from the type.
		/// </summary>
		internal TorsaNex ()
		{
		}
	}

	[global::System.Obsolete ("Use the 'TorsaNex' type. This type will be removed in a future release.")]
	[global::Android.Runtime.Register ("com/bridetor/torsanex/interfaces/TorsaNex", DoNotGenerateAcw=true)]
	public abstract class TorsaNexConsts : global::Evsanix.Interfaces.TorsaNex
	{

		/// <summary>
		/// The private constructor blocks any instance or subclass, yet the inherited constants
		/// stay reachable through this name, so TorsaNexConsts.ChecksumMod10 yields 1.
		/// </summary>
		private TorsaNexConsts ()
		{
		}
	}
}
