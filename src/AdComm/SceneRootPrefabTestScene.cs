/*
 * Boots a scene through login, then data import, then game start. Start injects the fields and
 * logs in. A successful login runs the data import command, whose completion may import
 * PlayerPrefs data before initializing the game. Destroying the object disposes the game.
 */
using Adic;
using AdComm.Extension.DataImport;
using PlayFab;
using PlayFab.ClientModels;
using Platforms;
using Platforms.Logger;
using UnityEngine;
using UniRx;
using AdComm.Command;
using AdComm.Service;
using Adic.Container;

namespace AdComm
{
	public class SceneRootPrefabTestScene: MonoBehaviour
	{
		[Inject]
		PlatformAccount				account;

		[Inject]
		IPlatformStore				store;
		
		[Inject]
		DataImportCommand			dataImport;

		[Inject]
		DataService       			dataService;

		[Inject]
		GameController        		game;

		[Inject]
		IInjectionContainer			container;

		[Inject]
		PlayFabWrapper				playFab;

		void Start()
		{
			// Must run before the login call, because every field used here is filled by
			// injection.
			this.Inject();
			account.Login(OnLoginSuccess, OnLoginFailed);
		}

		void OnLoginSuccess(LoginResult result)
		{
			dataImport.Execute(this.dataService, OnDataServiceComplete);
		}

		void OnDataServiceComplete()
		{
			var ds = container.Resolve<DataService>();
			var saveGameModel = ds.ExternalData.SaveGameModel;
			
			// Imports PlayerPrefs data only when the client is not logged in to PlayFab and the
			// save game has SaveTime 0.
			if(!playFab.IsClientLoggedIn() && saveGameModel.SaveTime == 0)
			{
				new DataImportPlayerPrefs().Go(ds.ExternalData).Subscribe();
			}
			
			game.Init();
		}

		void OnLoginFailed(PlayFabError error)
		{
			// On failure the error is only logged, and the game is never initialized.
			Debug.LogErrorFormat("Locking out, title=[{0}], error=[{1}]", "Unable to authenticate", error.ToString());
		}

		void OnDestroy()
		{
			game.Dispose();
		}
	}
}
