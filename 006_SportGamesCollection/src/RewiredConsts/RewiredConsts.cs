/*
 * Integer ids that name Rewired actions, action-map categories, controller layouts and players, so
 * code passes a named constant to calls such as GetButtonDown or GetPlayer instead of a bare
 * number. Action groups its ids under the category set in each ActionIdFieldInfo attribute, and
 * Player labels its ids through PlayerIdFieldInfo. The values only work while they match the ids
 * configured in the Rewired input manager; a constant that drifts from that setup makes input
 * queries read a different action or player. SimulateButtonClickFromInputAction marks its action
 * field with ActionIdProperty(typeof(Action)), which ties that Inspector field to this class.
 */
using Rewired;

#pragma warning disable 1591

namespace SportGamesCollection.RewiredConsts {
    /// <summary>
    /// Action ids span 5 to 60, with 39 unused and none repeated. Declaration order follows the
    /// categories, not the numbers: ThrowAngleShotPut (51) sits between 32 and 33, and Accelerate
    /// (21) comes after 22 and 23. Nothing may treat these ids as a contiguous or ordered range;
    /// look each one up by name.
    /// </summary>
    public static class Action {
			// Custom Category
							// UI
					[Rewired.Dev.ActionIdFieldInfo(categoryName="UI" , friendlyName="Submit Button")]
					public const int UISubmit = 5;
							/// <summary>
							/// UI category covers submit, cancel, navigation axes, page buttons and
							/// a virtual cursor. SliderInputHelper reads the horizontal action by
							/// the string "UIHorizontal" rather than by this id, so that lookup
							/// depends on the action's name in Rewired while this constant depends
							/// on its id.
							/// </summary>
							[Rewired.Dev.ActionIdFieldInfo(categoryName="UI" , friendlyName="Cancel")]
					public const int UICancel = 6;
							[Rewired.Dev.ActionIdFieldInfo(categoryName="UI" , friendlyName="Horizontal Axis")]
					public const int UIHorizontal = 7;
							[Rewired.Dev.ActionIdFieldInfo(categoryName="UI" , friendlyName="Vertical Axis")]
					public const int UIVertical = 8;
							[Rewired.Dev.ActionIdFieldInfo(categoryName="UI" , friendlyName="Cheat Menu")]
					public const int CheatMenu = 9;
							[Rewired.Dev.ActionIdFieldInfo(categoryName="UI" , friendlyName="ALT 1")]
					public const int UIAlternativButton1 = 10;
							[Rewired.Dev.ActionIdFieldInfo(categoryName="UI" , friendlyName="ALT 2")]
					public const int UIAlternativButton2 = 11;
							[Rewired.Dev.ActionIdFieldInfo(categoryName="UI" , friendlyName="Pause")]
					public const int UIPause = 12;
							[Rewired.Dev.ActionIdFieldInfo(categoryName="UI" , friendlyName="Page Left")]
					public const int UIShoulderL = 13;
							[Rewired.Dev.ActionIdFieldInfo(categoryName="UI" , friendlyName="Page Right")]
					public const int UIShoulderR = 14;
							[Rewired.Dev.ActionIdFieldInfo(categoryName="UI" , friendlyName="Horizontal Cursor")]
					public const int UICursorHorizontal = 18;
							[Rewired.Dev.ActionIdFieldInfo(categoryName="UI" , friendlyName="Vertical Cursor")]
					public const int UICursorVertical = 19;
							[Rewired.Dev.ActionIdFieldInfo(categoryName="UI" , friendlyName="Cursor Click")]
					public const int UICursorClick = 20;
							[Rewired.Dev.ActionIdFieldInfo(categoryName="UI" , friendlyName="Action0")]
					public const int UISkipCutscene = 44;
			// Custom Category
							// For aiming and shooting
					[Rewired.Dev.ActionIdFieldInfo(categoryName="For aiming and shooting" , friendlyName="Vertical aim")]
					public const int AimVertical = 15;
							/// <summary>
							/// Aiming and shooting use two axes and one button, with ids 15 to 17
							/// in declaration order.
							/// </summary>
							[Rewired.Dev.ActionIdFieldInfo(categoryName="For aiming and shooting" , friendlyName="Horizontal aim")]
					public const int AimHorizontal = 16;
							[Rewired.Dev.ActionIdFieldInfo(categoryName="For aiming and shooting" , friendlyName="Shoot arrow")]
					public const int Shoot = 17;
					// Running
					[Rewired.Dev.ActionIdFieldInfo(categoryName="Running" , friendlyName="Tighten up")]
					public const int TightenUp = 24;
					// For weightlifting
					[Rewired.Dev.ActionIdFieldInfo(categoryName="For weightlifting" , friendlyName="Powering up through this action")]
					public const int WeightliftingPowerUp = 25;
							/// <summary>
							/// Weightlifting has one power-up action and a separate hold action per
							/// arm (26 left, 27 right), so each arm is read through its own id;
							/// TightenUp above is the only Running action.
							/// </summary>
							[Rewired.Dev.ActionIdFieldInfo(categoryName="For weightlifting" , friendlyName="Holding the left arm")]
					public const int WeightliftingHoldLeft = 26;
							[Rewired.Dev.ActionIdFieldInfo(categoryName="For weightlifting" , friendlyName="Holding the right arm")]
					public const int WeightliftingHoldRight = 27;
					// Category0
					[Rewired.Dev.ActionIdFieldInfo(categoryName="Category0" , friendlyName="Action0")]
					public const int ThrowStart = 28;
							/// <summary>
							/// Category0 holds the throwing actions. The shot put has its own angle
							/// (51) and throw (52) ids beside the general ThrowAngle (32) and
							/// QuicktimeThrow (33), so shot put input is queried separately from
							/// the other throws.
							/// </summary>
							[Rewired.Dev.ActionIdFieldInfo(categoryName="Category0" , friendlyName="Action0")]
					public const int AccelerateLeft = 29;
							[Rewired.Dev.ActionIdFieldInfo(categoryName="Category0" , friendlyName="Action0")]
					public const int AccelerateRight = 30;
							[Rewired.Dev.ActionIdFieldInfo(categoryName="Category0" , friendlyName="Action0")]
					public const int AccelerateThrow = 31;
							[Rewired.Dev.ActionIdFieldInfo(categoryName="Category0" , friendlyName="Action0")]
					public const int ThrowAngle = 32;
							[Rewired.Dev.ActionIdFieldInfo(categoryName="Category0" , friendlyName="Shot put throw angle selection")]
					public const int ThrowAngleShotPut = 51;
							[Rewired.Dev.ActionIdFieldInfo(categoryName="Category0" , friendlyName="Action0")]
					public const int QuicktimeThrow = 33;
							[Rewired.Dev.ActionIdFieldInfo(categoryName="Category0" , friendlyName="Shot put throwing action")]
					public const int QuicktimeThrowShotPut = 52;
			// Custom Category
							// High jumping
					[Rewired.Dev.ActionIdFieldInfo(categoryName="High jumping" , friendlyName="Jump up")]
					public const int JumpUp = 34;
							/// <summary>
							/// High jumping has one jump action and four directional reactions
							/// whose ids go up 35, right 36, left 37, down 38, which is not their
							/// declaration order.
							/// </summary>
							[Rewired.Dev.ActionIdFieldInfo(categoryName="High jumping" , friendlyName="React up")]
					public const int HighJumpReactUp = 35;
							[Rewired.Dev.ActionIdFieldInfo(categoryName="High jumping" , friendlyName="React down")]
					public const int HighJumpReactDown = 38;
							[Rewired.Dev.ActionIdFieldInfo(categoryName="High jumping" , friendlyName="React left")]
					public const int HighJumpReactLeft = 37;
							[Rewired.Dev.ActionIdFieldInfo(categoryName="High jumping" , friendlyName="React right")]
					public const int HighJumpReactRight = 36;
			// Custom Category
							// Common Gameplay
					[Rewired.Dev.ActionIdFieldInfo(categoryName="Common Gameplay" , friendlyName="QTE A")]
					public const int QuickActionA = 22;
							/// <summary>
							/// Common gameplay uses ids 21 to 23: one Accelerate action and two
							/// quick-time actions.
							/// </summary>
							[Rewired.Dev.ActionIdFieldInfo(categoryName="Common Gameplay" , friendlyName="QTE B")]
					public const int QuickActionB = 23;
							[Rewired.Dev.ActionIdFieldInfo(categoryName="Common Gameplay" , friendlyName="Accelerate")]
					public const int Accelerate = 21;
			// Custom Category
							// For Downhill and Slalom
					[Rewired.Dev.ActionIdFieldInfo(categoryName="For Downhill and Slalom" , friendlyName="For starting from the box")]
					public const int Start = 40;
							/// <summary>
							/// Downhill and Slalom has start, steer and brake, a downhill-only
							/// AccelerateD (43) that is distinct from the common Accelerate (21),
							/// and left and right carving at 45 and 46.
							/// </summary>
							[Rewired.Dev.ActionIdFieldInfo(categoryName="For Downhill and Slalom" , friendlyName="For moving left or right")]
					public const int Steer = 41;
							[Rewired.Dev.ActionIdFieldInfo(categoryName="For Downhill and Slalom" , friendlyName="For loosing speed")]
					public const int Brake = 42;
							[Rewired.Dev.ActionIdFieldInfo(categoryName="For Downhill and Slalom" , friendlyName="Getting speed (only Downhill)")]
					public const int AccelerateD = 43;
							[Rewired.Dev.ActionIdFieldInfo(categoryName="For Downhill and Slalom" , friendlyName="Carve left")]
					public const int CarveL = 45;
							[Rewired.Dev.ActionIdFieldInfo(categoryName="For Downhill and Slalom" , friendlyName="Carve right")]
					public const int CarveR = 46;
			// Custom Category
							// Sled
					[Rewired.Dev.ActionIdFieldInfo(categoryName="Sled" , friendlyName="Action0")]
					public const int SledSteer = 47;
							/// <summary>
							/// Sled actions occupy 47 to 50 and 53 to 55, skipping the shot put ids
							/// 51 and 52.
							/// </summary>
							[Rewired.Dev.ActionIdFieldInfo(categoryName="Sled" , friendlyName="Action0")]
					public const int SledStart = 48;
							[Rewired.Dev.ActionIdFieldInfo(categoryName="Sled" , friendlyName="Action0")]
					public const int SledJump = 49;
							[Rewired.Dev.ActionIdFieldInfo(categoryName="Sled" , friendlyName="Action0")]
					public const int SledLeaning = 50;
							[Rewired.Dev.ActionIdFieldInfo(categoryName="Sled" , friendlyName="Action0")]
					public const int SledUp = 53;
							[Rewired.Dev.ActionIdFieldInfo(categoryName="Sled" , friendlyName="Action0")]
					public const int SledDown = 54;
							[Rewired.Dev.ActionIdFieldInfo(categoryName="Sled" , friendlyName="Action0")]
					public const int SledQTEButtonA = 55;
			// Custom Category
							// Curling
					[Rewired.Dev.ActionIdFieldInfo(categoryName="Curling" , friendlyName="Select direction and strenght")]
					public const int Select = 56;
							/// <summary>
							/// Curling ids 56 to 60 are the highest action ids defined here.
							/// </summary>
							[Rewired.Dev.ActionIdFieldInfo(categoryName="Curling" , friendlyName="Aim direction")]
					public const int AimDirection = 57;
							[Rewired.Dev.ActionIdFieldInfo(categoryName="Curling" , friendlyName="Aim rotation")]
					public const int AimRotation = 58;
							[Rewired.Dev.ActionIdFieldInfo(categoryName="Curling" , friendlyName="Sweep right")]
					public const int SweepRight = 59;
							[Rewired.Dev.ActionIdFieldInfo(categoryName="Curling" , friendlyName="Sweep left")]
					public const int SweepLeft = 60;
    }

    /// <summary>
    /// Action-map category ids. UIInputController finds UI maps by the category name "UI", not by
    /// the id 1 defined here.
    /// </summary>
    public static class Category {
        public const int Default = 0;
		
		public const int UI = 1;
    }

    /// <summary>
    /// Layout ids per controller kind; each kind defines only its Default layout, 0.
    /// </summary>
    public static class Layout {

        public static class CustomController {

            public const int Default = 0;
        }

        public static class Joystick {
            
            public const int Default = 0;
        }

        public static class Keyboard {
            
            public const int Default = 0;
        }

        public static class Mouse {
           
            public const int Default = 0;
        }
    }

    /// <summary>
    /// Five game players are numbered 0 to 4, and Rewired's system player has the separate id
    /// 9999999. SliderInputHelper's GetPlayer(0) reads Player1, and UIInputController's
    /// GetPlayers(false) leaves the system player out.
    /// </summary>
    public static class Player {
        // Default rewired players
		[Rewired.Dev.PlayerIdFieldInfo(friendlyName = "System")]
		public const int System = 9999999;
		// Custom players
		[Rewired.Dev.PlayerIdFieldInfo(friendlyName = "Player1")]
		public const int Player1 = 0;
		[Rewired.Dev.PlayerIdFieldInfo(friendlyName = "Player2")]
		public const int Player2 = 1;
		[Rewired.Dev.PlayerIdFieldInfo(friendlyName = "Player3")]
		public const int Player3 = 2;
		[Rewired.Dev.PlayerIdFieldInfo(friendlyName = "Player4")]
		public const int Player4 = 3;
		[Rewired.Dev.PlayerIdFieldInfo(friendlyName = "Player4")]
		public const int Player5 = 4;

    }

}

#pragma warning restore 1591
