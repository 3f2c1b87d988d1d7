/*
 * Mirrors two AdMob integer enumerations, ad request error codes and targeting gender, whose
 * values must match the native library's since they cross as ints.
 */
using MonoTouch.CoreGraphics;
using MonoTouch.CoreLocation;
using MonoTouch.Foundation;
using MonoTouch.ObjCRuntime;
using MonoTouch.UIKit;

namespace TouchMob {
        public enum GADErrorCode : int {
                kGADErrorInvalidRequest = 0,
                kGADErrorNoFill = 1,
                kGADErrorNetworkError = 2,
                kGADErrorServerError = 3,
                kGADErrorOSVersionTooLow = 4,
                kGADErrorTimeout = 5,
        }

        public enum GADGender : int {
                kGADGenderUnknown = 0,
                kGADGenderMale = 1,
                kGADGenderFemale = 2,
        }

}
