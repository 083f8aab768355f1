using System.Collections.Generic;
using System.IO;
using Adic;
using Adic.Container;
using UniRx;
using UnityEngine;
using Xunit;
using TimeSpan = System.TimeSpan;

namespace AdComm.Tests
{
	/// <summary>
	/// Binds the timer and the services as GameRoot does.
	/// </summary>
	public class ServicesRoot : ContextRoot
	{
		public readonly TimerService Timer = new TimerService();
		public IInjectionContainer Container;

		public override void SetupContainers()
		{
			Container = AddContainer<InjectionContainer>();
			Container
				.Bind<TimerService>().To<TimerService>(Timer)
				.Bind<UniRx.IObservable<TimeSpan>>().To<UniRx.IObservable<TimeSpan>>(Timer.GetTimer(TimerService.Timer.Standard)).As(TimerService.Timer.Standard)
				.Bind<UniRx.IObservable<TimeSpan>>().To<UniRx.IObservable<TimeSpan>>(Timer.GetTimer(TimerService.Timer.Generator)).As(TimerService.Timer.Generator)
				.Bind<NavigationService>().ToSingleton();
		}

		public override void Init() { }
	}

	public class ServicesTests
	{
		static ServicesRoot Boot()
		{
			EngineLoop.Reset(Path.Combine(Path.GetTempPath(), "adcomm-services-test"));
			ContextRoot.containersData = null;
			return new GameObject("root").AddComponent<ServicesRoot>();
		}

		[Fact]
		public void ModalThatCannotStackWaitsHiddenUntilTheOpenModalCloses()
		{
			var nav = Boot().Container.Resolve<NavigationService>();
			var first = ModalPrefab("First", false);
			var second = ModalPrefab("Second", false);
			var loading = ModalPrefab("Loading", true);

			var shown = nav.CreateModal(first);
			Assert.True(shown.gameObject.activeSelf);
			var waiting = nav.CreateModal(second);
			Assert.False(waiting.gameObject.activeSelf);
			Assert.Same(shown, nav.CreateModal(first));
			Assert.True(nav.IsModalOrWindowActive(first));
			Assert.False(nav.IsModalOrWindowActive(second));
			var stacked = nav.CreateModal(loading);
			Assert.True(stacked.gameObject.activeSelf);
			nav.CloseModal();
			EngineLoop.Frame();
			EngineLoop.Frame();
			Assert.True(stacked == null);
			Assert.False(waiting.gameObject.activeSelf);

			// The top modal's outro ends in OnOutroFinished, which unregisters and destroys it.
			nav.CloseModal();
			EngineLoop.Frame();
			EngineLoop.Frame();
			Assert.True(shown == null);
			Assert.True(waiting.gameObject.activeSelf);
			Assert.True(nav.ModalsOpen);

			nav.CloseModal();
			EngineLoop.Frame();
			EngineLoop.Frame();
			Assert.False(nav.ModalsOpen);
		}

		[Fact]
		public void WindowReadyFiresWhenTheWindowIntroEndsAndAgainWhenTheOpenWindowIsAskedFor()
		{
			var nav = Boot().Container.Resolve<NavigationService>();
			var store = EngineLoop.BuildAsset(() =>
			{
				var go = new GameObject("Store");
				go.AddComponent<Animator>().TriggerEvents.AddRange(new[]
				{
					new Animator.TriggerEvent { Trigger = "Intro", Message = "OnIntroFinished" },
					new Animator.TriggerEvent { Trigger = "Outro", Message = "OnOutroFinished" },
				});
				go.AddComponent<Window>();
				return go;
			});
			var ready = new List<Window>();
			nav.WindowReady.Subscribe(ready.Add);

			nav.CreateWindow(store);
			Assert.True(nav.WindowOpen);
			Assert.Empty(ready);
			EngineLoop.Frame();
			EngineLoop.Frame();
			Assert.Single(ready);

			nav.CreateWindow(store);
			Assert.Equal(2, ready.Count);
			Assert.Same(ready[0], ready[1]);

			nav.CloseWindow();
			Assert.False(nav.WindowOpen);
		}

		static GameObject ModalPrefab(string name, bool canStack)
		{
			return EngineLoop.BuildAsset(() =>
			{
				var go = new GameObject(name);
				go.AddComponent<Animator>().TriggerEvents.AddRange(new[]
				{
					new Animator.TriggerEvent { Trigger = "Intro", Message = "OnIntroFinished" },
					new Animator.TriggerEvent { Trigger = "Outro", Message = "OnOutroFinished" },
				});
				go.AddComponent<LoadingModal>().CanStack = canStack;
				return go;
			});
		}
	}
}
