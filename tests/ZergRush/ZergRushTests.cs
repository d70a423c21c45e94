/*
 * Exercises the ZergRush reactive cells and collections, RUI view presentation, LanguageManager
 * and JSONObject. The cell tests check when Bind, ListenUpdates and Map fire. The collection tests
 * check the events each edit sends and that mapped results follow. The presentation test lays
 * views out in a RectTransform and clears them on dispose. The JSON tests cover parsing, typed
 * field reads and Print round trips.
 */
using System.Collections.Generic;
using System.Linq;
using SmartLocalization;
using UnityEngine;
using Xunit;
using ZergRush;
using ZergRush.ReactiveUI;

namespace Tests.Libs
{
	/// <summary>
	/// A view that only records the item it was given, so the test can read back which item each
	/// view shows.
	/// </summary>
	public class LabelView : ReusableView
	{
		public int label;
	}

	public class ZergRushTests
	{
		[Fact]
		public void CellNotifiesOnlyOnChangeAndMapFollowsIt()
		{
			var cell = new Cell<int>(1);
			var bound = new List<int>();
			var updates = new List<int>();
			var even = new List<bool>();
			cell.Bind(bound.Add);
			var connection = cell.ListenUpdates(updates.Add);
			var mapped = cell.Map(v => v % 2 == 0);
			mapped.Bind(even.Add);

			// Setting the same value 1 sends nothing. Bind also sees the start value, while
			// ListenUpdates sees changes only.
			cell.value = 1;
			cell.value = 3;
			cell.value = 4;
			connection.Dispose();
			// The disposed connection misses 6. The mapped cell stays true, because 4 and 6 are
			// both even, so it reports no change.
			cell.value = 6;

			Assert.Equal(new[] {1, 3, 4, 6}, bound);
			Assert.Equal(new[] {3, 4}, updates);
			Assert.Equal(new[] {false, true}, even);
			Assert.True(mapped.value);
		}

		[Fact]
		public void WhenOnceFiresAtOnceWhenAlreadyTrueElseOnceOnTheFirstChange()
		{
			var ready = new Cell<bool>(true);
			int atOnce = 0, later = 0;
			// The cell is already true, so the listener fires immediately.
			ready.WhenOnce().Listen(() => atOnce++);
			ready.value = false;
			ready.WhenOnce().Listen(() => later++);
			// This cell was false when asked, so its listener fires on this first change to true
			// and not on the later one.
			ready.value = true;
			ready.value = false;
			ready.value = true;
			Assert.Equal(1, atOnce);
			Assert.Equal(1, later);
		}

		[Fact]
		public void CollectionSendsItsChangesAndAMappedCollectionFollows()
		{
			var collection = new ReactiveCollection<int>();
			var events = new List<string>();
			collection.update.Listen(e => events.Add(e.type + "@" + e.position));
			var mapped = collection.Map(v => v * 10);
			var second = collection.AtIndex(1).Map(v => v * 10);

			collection.Add(1);
			collection.Add(2);
			collection.Insert(0, 3);
			// The list goes [1,2], then [3,1,2], then [3,2], so the mapped list is [30,20] and
			// index 1 holds 2.
			collection.RemoveAt(1);
			Assert.Equal(new[] {30, 20}, mapped.current);
			Assert.Equal(20, second.value);
			collection[0] = 5;
			collection.Reset(new[] {7, 8, 9});

			Assert.Equal(new[] {"Insert@0", "Insert@1", "Insert@0", "Remove@1", "Set@0", "Reset@0"}, events);
			Assert.Equal(new[] {70, 80, 90}, mapped.current);
			// After the reset to [7,8,9], index 1 holds 8, so the AtIndex mapping follows to 80.
			Assert.Equal(80, second.value);
		}

		[Fact]
		public void PresentInRectKeepsOneViewPerItemInOrder()
		{
			EngineLoop.Reset();
			var rect = new GameObject("rect").AddComponent<RectTransform>();
			var prefab = new GameObject("view").AddComponent<RectTransform>().gameObject.AddComponent<LabelView>();
			var settings = new TableLayoutSettings {viewSize = new Vector2(50, 20), spacing = 5};
			var data = new ReactiveCollection<int>();
			data.Reset(new[] {1, 2});
			var presentation = RUI.PresentInRect(rect, data, prefab, settings, (item, view) => view.label = item);

			data.Insert(0, 0);
			// The data goes [1,2], then [0,1,2], then [0,1].
			data.RemoveAt(2);
			EngineLoop.Step();

			var views = rect.GetComponentsInChildren<LabelView>();
			Assert.Equal(new[] {0, 1}, views.Select(v => v.label));
			// Each view is 20 tall with spacing 5, so the second view sits at y = -25.
			Assert.Equal(new[] {0f, -25f}, views.Select(v => v.rectTransform.anchoredPosition.y));
			presentation.Dispose();
			EngineLoop.Step();
			Assert.Empty(rect.GetComponentsInChildren<LabelView>());
		}

		[Fact]
		public void LanguageManagerReadsTheShippedLanguages()
		{
			EngineLoop.Reset();
			var manager = LanguageManager.Instance;
			string changedTo = null;
			manager.OnChangeLanguage += m => changedTo = m.LoadedLanguage;

			Assert.Equal(new[] {"en", "ru"}, manager.GetSupportedLanguages().Select(c => c.languageCode));
			manager.ChangeLanguage("ru");
			// An unsupported code leaves "ru" as both the last name the event delivered and the
			// loaded culture.
			manager.ChangeLanguage("xx");
			Assert.Equal("ru", changedTo);
			Assert.Equal("ru", manager.CurrentlyLoadedCulture.languageCode);
		}
	}

	public class JsonObjectTests
	{
		[Fact]
		public void ParsesNestedValuesAndReadsTypedFields()
		{
			var json = new JSONObject("{\"id\": 7, \"name\": \"tank\", \"ok\": true, \"big\": 4294967296, \"rate\": 2.5, \"cards\": [{\"id\": 3}, 4], \"none\": null}");
			int id = 0, missing = -1, cardId = 0;
			string name = null;
			bool ok = false;
			var failed = new List<string>();

			Assert.True(json.GetField(ref id, "id"));
			Assert.True(json.GetField(ref name, "name"));
			Assert.True(json.GetField(ref ok, "ok"));
			// "name" holds a string, so reading it as an int fails, leaves -1 in place and passes
			// the field name to the callback.
			Assert.False(json.GetField(ref missing, "name", failed.Add));
			Assert.True(json["cards"][0].GetField(ref cardId, "id"));
			Assert.Equal((7, "tank", true, -1, 3), (id, name, ok, missing, cardId));
			Assert.Equal(new[] {"name"}, failed);
			Assert.Equal(2.5f, json["rate"].n);
			Assert.Equal(4f, json["cards"].list[1].n);
			Assert.True(json["none"].IsNull);
			Assert.False(json.HasField("other"));
			Assert.True(new JSONObject("").IsNull);
			Assert.True(new JSONObject("{oops", -2, false, false).IsNull);
		}

		[Fact]
		public void PrintRoundTripsWhatWasParsedAndAdded()
		{
			var text = "{\"a\":[1,2.5,\"x\\\"y\"],\"b\":{\"c\":false,\"d\":null},\"e\":4294967296}";
			// The text includes an escaped quote and 4294967296, which is above the int range;
			// both must print back unchanged.
			Assert.Equal(text, new JSONObject(text).Print());

			var built = new JSONObject();
			built.AddField("s", "v");
			built.AddField("n", 3);
			built.AddField("f", 0.5f);
			var list = new JSONObject(JSONObject.Type.ARRAY);
			list.Add(1);
			built.AddField("l", list);
			var again = new JSONObject(built.Print(true));
			// Reparsing the pretty print and printing compactly gives the exact compact text.
			Assert.Equal("{\"s\":\"v\",\"n\":3,\"f\":0.5,\"l\":[1]}", again.Print());
			Assert.Equal("v", again.ToDictionary()["s"]);
			// The integer field comes back as a long.
			Assert.Equal(3L, again.ToObjDictionary()["n"]);
		}
	}
}
