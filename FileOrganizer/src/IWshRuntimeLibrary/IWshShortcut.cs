/*
 * Declares the COM interface of a Windows Script Host shortcut so managed code can read its full
 * name and set its description, icon location and target path, then call Save. Each member is
 * bound by its dispatch id, and strings are marshalled as BSTRs.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Reflection;

namespace IWshRuntimeLibrary
{
	/// <summary>
	/// The Guid identifies the COM interface, and TypeIdentifier lets this local declaration match
	/// the same interface defined elsewhere.
	/// </summary>
	[Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B")]
	[ComImport, TypeIdentifier, DefaultMember("FullName")]
	public interface IWshShortcut
	{
		[DispId(0)]
		string FullName
		{
			[return: MarshalAs(UnmanagedType.BStr)]
			[MethodImpl(MethodImplOptions.InternalCall), DispId(0)]
			get;
		}

		[DispId(1001)]
		string Description
		{
			[return: MarshalAs(UnmanagedType.BStr)]
			[MethodImpl(MethodImplOptions.InternalCall), DispId(1001)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall), DispId(1001)]
			[param: In, MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1003)]
		string IconLocation
		{
			[return: MarshalAs(UnmanagedType.BStr)]
			[MethodImpl(MethodImplOptions.InternalCall), DispId(1003)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall), DispId(1003)]
			[param: In, MarshalAs(UnmanagedType.BStr)]
			set;
		}
		[DispId(1005)]
		string TargetPath
		{
			[return: MarshalAs(UnmanagedType.BStr)]
			[MethodImpl(MethodImplOptions.InternalCall), DispId(1005)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall), DispId(1005)]
			[param: In, MarshalAs(UnmanagedType.BStr)]
			set;
		}
		/// <summary>
		/// Until Save is called, property changes are not written to the shortcut.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall), DispId(2001)]
		void Save();
	}
}
