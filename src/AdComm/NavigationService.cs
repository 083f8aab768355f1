namespace AdComm {
	using System.Collections.Generic;
	using System.Linq;
	using Adic;
	using Platforms;
	using UniRx;
	using UnityEngine;
	using UnityEngine.SceneManagement;
	using Logger = Platforms.Logger.Logger;

	/// <summary>
	/// Opens and closes the modals and the window. Modal and window prefabs carry their own canvas,
	/// so their instances are placed at the scene root. A modal shows (OnModalRegistered) when no
	/// other modal is open, or at once over the open ones if it CanStack; otherwise it waits hidden
	/// until the open ones have closed. One window is open at a time.
	/// </summary>
	public class NavigationService {
		// Shown modals, bottom to top.
		private readonly List< ModalBase > modals = new List< ModalBase >();

		// Registered modals that wait, hidden, for the shown ones to close.
		private readonly List< ModalBase > waiting = new List< ModalBase >();

		// The prefab each modal was made from.
		private readonly Dictionary< ModalBase, GameObject > modalPrefabs = new Dictionary< ModalBase, GameObject >();

		private readonly Subject< Window > windowReady = new Subject< Window >();

		private Window window;

		private GameObject windowPrefab;

		private bool windowIsReady;

		private readonly Logger logger;

		[Inject]
		private IPlatformStore platformStore;

		[Inject]
		private DataService dataService;

		public NavigationService() {
			this.logger = Logger.GetLogger( this );
		}

		/// <summary>
		/// The loading modal a purchase opens (StoreItemServiceVisualController) closes on its failure
		/// or with the rewards of a store item of the balance data; a purchase of any other item (an
		/// experiment bought by its id) ends with its success, so the loading modal closes then. A
		/// container that binds no store makes no purchases.
		/// </summary>
		[Inject]
		private void PostConstruct() {
			if ( this.platformStore == null ) {
				return;
			}

			this.platformStore.OnPurchaseSuccess
				.Where( ev => !this.dataService.Store.Any( data => data.ItemId == ev.Item.ItemId ) )
				.Subscribe( _ => {
					this.DropDestroyed();
					foreach ( var modal in this.modals.OfType< LoadingModal >().ToList() ) {
						modal.CloseModal( Unit.Default );
					}
				} );
		}

		/// <summary>
		/// True while a modal is shown.
		/// </summary>
		public bool ModalsOpen {
			get {
				this.DropDestroyed();
				return this.modals.Count > 0;
			}
		}

		/// <summary>
		/// True while a window is open.
		/// </summary>
		public bool WindowOpen {
			get {
				this.DropDestroyed();
				return this.window != null;
			}
		}

		/// <summary>
		/// Emits a window when its intro has finished, or at once when an open, ready window is
		/// asked for again.
		/// </summary>
		public IObservable< Window > WindowReady {
			get { return this.windowReady.AsObservable(); }
		}

		/// <summary>
		/// Makes the modal from the prefab at the resource path and hands it the args.
		/// </summary>
		public ModalBase CreateModal( string resourcePath, params object[] args ) {
			var prefab = UnityEngine.Resources.Load< GameObject >( resourcePath );
			if ( prefab == null ) {
				this.logger.Error( "No modal prefab at [{0}]", resourcePath );
				return null;
			}

			return this.CreateModal( prefab, args );
		}

		public T CreateModal< T >( string resourcePath, params object[] args ) where T : ModalBase {
			return ( T ) this.CreateModal( resourcePath, args );
		}

		/// <summary>
		/// Instantiates the modal and calls its Init with the args, which registers it. A prefab
		/// that does not allow duplicates reuses its modal that is already shown or waiting: that
		/// one gets Init with the new args.
		/// </summary>
		public ModalBase CreateModal( GameObject prefab, params object[] args ) {
			this.DropDestroyed();
			if ( !prefab.GetComponent< ModalBase >().AllowDuplicateModals ) {
				var existing = this.FindModal( prefab );
				if ( existing != null ) {
					existing.Init( args );
					return existing;
				}
			}

			var modal = Object.Instantiate( prefab ).GetComponent< ModalBase >();
			// A modal goes with the newest loaded scene, if any: one the Game scene opens as it starts,
			// before Loading hands it the active scene, must not be unloaded with Loading.
			if ( SceneManager.sceneCount > 0 ) {
				SceneManager.MoveGameObjectToScene( modal.gameObject, SceneManager.GetSceneAt( SceneManager.sceneCount - 1 ) );
			}
			this.modalPrefabs[ modal ] = prefab;
			modal.Init( args );
			return modal;
		}

		/// <summary>
		/// Closes the top modal; it unregisters itself when its outro ends.
		/// </summary>
		public void CloseModal() {
			this.DropDestroyed();
			if ( this.modals.Count > 0 ) {
				this.modals[ this.modals.Count - 1 ].CloseModal( Unit.Default );
			}
		}

		/// <summary>
		/// Shows the modal, or has it wait until the shown ones close. Registering a modal again
		/// does nothing.
		/// </summary>
		public void RegisterModal( ModalBase modal ) {
			this.DropDestroyed();
			if ( this.modals.Contains( modal ) || this.waiting.Contains( modal ) ) {
				return;
			}

			if ( this.modals.Count == 0 || modal.CanStack ) {
				this.Show( modal );
			}
			else {
				this.waiting.Add( modal );
			}
		}

		public void UnregisterModal( ModalBase modal ) {
			this.modals.Remove( modal );
			this.waiting.Remove( modal );
			this.modalPrefabs.Remove( modal );
			this.DropDestroyed();
		}

		/// <summary>
		/// Opens the window from the prefab, closing the open one. Asking for the window that is
		/// already open keeps it, and emits WindowReady again once it is ready.
		/// </summary>
		public void CreateWindow( GameObject prefab ) {
			this.DropDestroyed();
			if ( this.window != null && this.windowPrefab == prefab ) {
				if ( this.windowIsReady ) {
					this.windowReady.OnNext( this.window );
				}

				return;
			}

			this.CloseWindow();

			var created = Object.Instantiate( prefab ).GetComponent< Window >();
			this.window = created;
			this.windowPrefab = prefab;
			this.windowIsReady = false;
			created.IntroAnimCompleted += this.OnWindowIntroCompleted;
			created.OnIntro();
		}

		/// <summary>
		/// Plays the open window's outro; the window removes itself when it ends.
		/// </summary>
		public void CloseWindow() {
			this.DropDestroyed();
			if ( this.window == null ) {
				return;
			}

			var closing = this.window;
			this.window = null;
			this.windowPrefab = null;
			this.windowIsReady = false;
			closing.IntroAnimCompleted -= this.OnWindowIntroCompleted;
			closing.OnExit( null );
		}

		/// <summary>
		/// True when a shown modal or the open window is the object or was made from it.
		/// </summary>
		public bool IsModalOrWindowActive( GameObject prefabOrInstance ) {
			this.DropDestroyed();
			if ( prefabOrInstance == null ) {
				return false;
			}

			foreach ( var modal in this.modals ) {
				GameObject prefab;
				this.modalPrefabs.TryGetValue( modal, out prefab );
				if ( modal.gameObject == prefabOrInstance || prefab == prefabOrInstance ) {
					return true;
				}
			}

			return this.window != null && ( this.window.gameObject == prefabOrInstance || this.windowPrefab == prefabOrInstance );
		}

		/// <summary>
		/// True when a shown modal or the open window holds a T component.
		/// </summary>
		public bool IsModalOrWindowActive< T >() where T : Component {
			this.DropDestroyed();
			foreach ( var modal in this.modals ) {
				if ( modal.GetComponentInChildren< T >( true ) != null ) {
					return true;
				}
			}

			return this.window != null && this.window.GetComponentInChildren< T >( true ) != null;
		}

		private void Show( ModalBase modal ) {
			this.modals.Add( modal );
			modal.OnModalRegistered();
		}

		private ModalBase FindModal( GameObject prefab ) {
			foreach ( var pair in this.modalPrefabs ) {
				if ( pair.Value == prefab && pair.Key != null ) {
					return pair.Key;
				}
			}

			return null;
		}

		private void OnWindowIntroCompleted( Window completed ) {
			if ( completed != this.window ) {
				return;
			}

			this.windowIsReady = true;
			this.windowReady.OnNext( completed );
		}

		/// <summary>
		/// Forgets modals and the window destroyed without closing (e.g. with their scene), and
		/// shows the first waiting modal once no modal is shown.
		/// </summary>
		private void DropDestroyed() {
			this.modals.RemoveAll( m => m == null );
			this.waiting.RemoveAll( m => m == null );
			var gone = new List< ModalBase >();
			foreach ( var modal in this.modalPrefabs.Keys ) {
				if ( modal == null ) {
					gone.Add( modal );
				}
			}

			foreach ( var modal in gone ) {
				this.modalPrefabs.Remove( modal );
			}

			if ( this.window == null ) {
				this.windowPrefab = null;
				this.windowIsReady = false;
			}

			if ( this.modals.Count == 0 && this.waiting.Count > 0 ) {
				var next = this.waiting[ 0 ];
				this.waiting.RemoveAt( 0 );
				this.Show( next );
			}
		}
	}
}
