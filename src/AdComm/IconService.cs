/*
 * Maps resource ids or raw keys to small and large sprites from an IconData asset loaded from
 * Resources at construction. Keys are lower-cased before lookup, and a missing key falls back to
 * the sprites of the "unknown" entry. The ResourceModel overloads pass the model's Id to the
 * string overloads.
 */
namespace AdComm {
	using Platforms.Logger;
	using static Resources;
	using UnityEngine;
	using Logger = Platforms.Logger.Logger;

	public class IconService {

		private IconData iconData;

		/// <summary>
		/// Copied from the "unknown" entry at construction, so that entry must exist in the asset.
		/// </summary>
		private readonly IconData.IconContainer defaultSprites;

		private Logger logger;

		public IconService() {
			this.logger = Logger.GetLogger( this );
			this.logger.Debug( "Initializing..." );
			this.iconData = UnityEngine.Resources.Load< IconData >( "Data/Misc/IconData" );
			this.defaultSprites = new IconData.IconContainer
				{ SmallSprite = this.iconData.Icons[ "unknown" ].SmallSprite, LargeSprite = this.iconData.Icons[ "unknown" ].LargeSprite };
			this.logger.Debug( "Initialization complete." );
		}

		public Sprite SmallIcon( ResourceModel key ) {
			// A null model throws NullReferenceException on Id, and the catch turns that into the
			// default sprite.
			try {
				return this.SmallIcon( key.Id );
			}
			catch ( System.NullReferenceException ) {
				return this.defaultSprites.SmallSprite;
			}
		}

		public Sprite SmallIcon( string key ) {
			try {
				IconData.IconContainer iconWrapper;

				// A null key fails in ToLower and is caught the same way; lookup matches only
				// entries whose stored keys are lower case.
				return !this.iconData.Icons.TryGetValue( key.ToLower(), out iconWrapper ) ? this.defaultSprites.SmallSprite : iconWrapper.SmallSprite;
			}
			catch ( System.NullReferenceException ) {
				return this.defaultSprites.SmallSprite;
			}
		}

		/// <summary>
		/// Large Static Icon
		/// </summary>
		public Sprite LargeIcon( ResourceModel key ) {
			try {
				return this.LargeIcon( key.Id );
			}
			catch ( System.NullReferenceException ) {
				return this.defaultSprites.LargeSprite;
			}
		}

		public Sprite LargeIcon( string key ) {
			try {
				IconData.IconContainer iconWrapper;

				return !this.iconData.Icons.TryGetValue( key.ToLower(), out iconWrapper ) ? this.defaultSprites.LargeSprite : iconWrapper.LargeSprite;
			}
			catch ( System.NullReferenceException ) {
				return this.defaultSprites.LargeSprite;
			}
		}

		/// <summary>
		/// Unlike the sprite methods there is no catch here, so a null model or key throws instead
		/// of falling back.
		/// </summary>
		public IconData.IconContainer Container( ResourceModel key ) {
			return this.Container( key.Id );
		}

		public IconData.IconContainer Container( string key ) {
			IconData.IconContainer iconWrapper;

			return !this.iconData.Icons.TryGetValue( key.ToLower(), out iconWrapper ) ? this.defaultSprites : iconWrapper;
		}
	}
}
