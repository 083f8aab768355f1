using System.Collections.Generic;
using System.IO;
using System.Linq;
using Adic;
using Adic.Container;
using AdComm;
using AdComm.Host;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

[Collection("Engine")]
public class ViewsTests
{
	static readonly PointerEventData LeftClick = new PointerEventData { button = PointerEventData.InputButton.Left };

	/// <summary>Starts a fresh engine whose MonoBehaviours are injected from one container holding the navigation service.</summary>
	static NavigationService StartWithNavigation()
	{
		EngineLoop.Reset(Path.Combine(Path.GetTempPath(), "adcomm-views-test"));
		var navigation = new NavigationService();
		IInjectionContainer container = new InjectionContainer();
		container.Bind<NavigationService>().To(navigation);
		ContextRoot.containersData = new List<ContextRoot.InjectionContainerData> { new ContextRoot.InjectionContainerData(container, true) };
		return navigation;
	}

	[Fact]
	public void QuestionModalFromItsPrefabEmitsYesWhenYesIsClickedAndClosesAfterItsOutro()
	{
		var navigation = StartWithNavigation();
		try
		{
			var modal = navigation.CreateModal<QuestionModal>("Prefabs/Modals/QuestionModal",
				new QuestionModal.AskModel { Header = "Leaving Game", Question = "Are you sure?" });
			var answers = new List<QuestionModal.ClickedButton>();
			modal.OnClick.Subscribe(answers.Add);
			EngineLoop.Frame();
			EngineLoop.Frame();

			Assert.True(navigation.ModalsOpen);
			Assert.Equal("Are you sure?", modal.Txt_Message.text);

			modal.Btn_Yes.OnPointerClick(LeftClick);
			Assert.Equal(QuestionModal.ClickedButton.Yes, Assert.Single(answers));

			EngineLoop.Frame();
			EngineLoop.Frame();
			Assert.False(navigation.ModalsOpen);
			Assert.True(modal == null);
		}
		finally { ContextRoot.containersData = null; }
	}

	[Fact]
	public void GeneratorListShowsTheFirstGeneratorOfTheSelectedGroupOnTopAndARowFromThePrefabForEachOther()
	{
		var data = Path.Combine(Path.GetTempPath(), "adcomm-views-game-test");
		if (Directory.Exists(data)) Directory.Delete(data, true);
		EngineLoop.Reset(data);
		// The game loads its data once a run: a fresh start gets a fresh DataService.
		typeof(DataService).GetField("_instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
		// No start replayed from an earlier test's game reaches this one's services before it starts.
		((ReplayBroker)ReplayBroker.Default).Reset();
		try
		{
			Scenes.Register();
			EngineLoop.Start(0);
			for (var i = 0; i < 600 && Object.FindObjectOfType<GeneratorCollectionPresenter>() == null; i++) EngineLoop.Frame();
			EngineLoop.Frame();
			var list = Object.FindObjectOfType<GeneratorCollectionPresenter>();
			var currency = ContextRoot.containersData[0].container.Resolve<CurrencyViewModel>();

			currency.Wire(AdComm.Resources.Get("Potato"));
			currency.OnCurrencyChanged();
			EngineLoop.Frame();

			Assert.Equal("Farmer", list.PrimaryGenerator.ViewModel.Generator.Id);
			var rows = list.StandardContainer.Cast<Transform>().Select(t => t.GetComponent<GeneratorView>()).ToArray();
			Assert.Equal(new[] { "Commune" }, rows.Select(r => r.ViewModel.Generator.Id).ToArray());
		}
		finally
		{
			// Destroying the game's root disposes its container, so the game's services leave the
			// static brokers before another test starts a game.
			var root = Object.FindObjectOfType<GameRoot>();
			if (root != null) Object.DestroyImmediate(root.gameObject);
			ContextRoot.containersData = null;
		}
	}
}
