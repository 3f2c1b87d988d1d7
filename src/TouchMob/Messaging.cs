/*
 * Declares P/Invoke bindings to the Objective-C runtime's message-send functions in libobjc, typed
 * for selectors that take three ints or three floats and return nothing. Each shape has a plain
 * send and a send to the superclass implementation; callers pass native handles for the receiver
 * and the selector.
 */
using System;
using System.Runtime.InteropServices;
using MonoTouch.ObjCRuntime;
using MonoTouch.UIKit;

namespace TouchMob
{
    public class Messaging
    {

        // any objc<->C# translation to run a function on the outlet


        const String LIBOBJC_DYLIB = "/usr/lib/libobjc.dylib";

        /// <summary>
        /// EntryPoint maps differently named C# methods onto one native function, and each
        /// signature fixes how its arguments are marshalled.
        /// </summary>
        [ DllImport( LIBOBJC_DYLIB, EntryPoint = "objc_msgSend" ) ]
        public static extern void void_objc_msgSend_int_int_int(IntPtr receiver, IntPtr selector, int arg1, int arg2, int arg3);

        [ DllImport( LIBOBJC_DYLIB, EntryPoint = "objc_msgSendSuper" ) ]
        public static extern void void_objc_msgSendSuper_int_int_int(IntPtr receiver, IntPtr selector, int arg1, int arg2, int arg3);

        [ DllImport( LIBOBJC_DYLIB, EntryPoint = "objc_msgSend" ) ]
        public static extern void void_objc_msgSend_float_float_float(IntPtr receiver, IntPtr selector, float arg1, float arg2, float arg3);

        [ DllImport( LIBOBJC_DYLIB, EntryPoint = "objc_msgSendSuper" ) ]
        public static extern void void_objc_msgSendSuper_float_float_float(IntPtr receiver, IntPtr selector, float arg1, float arg2, float arg3);

        internal static System.Reflection.Assembly this_assembly = null;
    }
}
