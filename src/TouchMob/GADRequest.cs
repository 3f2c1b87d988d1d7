using MonoTouch.CoreGraphics;
using MonoTouch.CoreLocation;
using MonoTouch.Foundation;
using MonoTouch.ObjCRuntime;
using MonoTouch.UIKit;

namespace TouchMob {
	[BaseType (typeof(NSObject))]
	public partial interface GADRequest {
		// -(void)setBirthdayWithMonth:(int)m day:(int)d year:(int)y;
		[Export ("setBirthdayWithMonth:day:year:")]
		void SetBirthDay (int m, int d, int y);

		// -(void)setLocationWithLatitude:(float)Latitude longitude:(float)Longitude accuracy:(float)Accuracy;
		[Export ("setLocationWithLatitude:longitude:accuracy:")]
		void setLocation (float Latitude, float Longitude, float Accuracy);

		// -(void)setLocationWithDescription:(NSString *)description;
		[Export ("setLocationWithDescription:")]
		void setLocation (string description);

		// -(void)addKeyword:(NSString *)Keyword;
		[Export ("addKeyword:")]
		void addKeyword (string Keyword);

		// @property (nonatomic, retain) NSArray * testDevices;
		[Export ("setTestDevices:")]
		NSArray TestDevices { set;  }

		// @property (nonatomic) GADGender gender;
		[Export ("setGender:")]
		GADGender Gender { set;  }
	}

}
