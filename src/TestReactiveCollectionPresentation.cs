/*
 * Demo that fills a reactive collection with 50 int cells and shows it in six scroll rects with
 * reused views. These are plain vertical and horizontal lists, two grids, and two lists whose view
 * size grows with each value. A text line prints the whole collection. Through the shared factory,
 * each view binds its label to its cell. A coroutine then removes and inserts items at random
 * every two seconds and renumbers all values after each change, so every cell's value equals its
 * index.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using ZergRush;
using ZergRush.ReactiveUI;
using UnityEngine.UI;

class TestReactiveCollectionPresentation : ConnectableObject
{
 public TestReactiveCollectionView prefab;
 public ReactiveScrollRect vertical;
 public ReactiveScrollRect horizontal;
 public ReactiveScrollRect gridVertical;
 public ReactiveScrollRect gridHorizontal;
 public ReactiveScrollRect variableVertical;
 public ReactiveScrollRect variableHorizontal;
 ReactiveCollection<Cell<int>> data = new ReactiveCollection<Cell<int>>();
 public Text printCollection;
 public TableLayoutSettings settingsVertical;
 public TableLayoutSettings settingsHorizontal;
 public TableLayoutSettings settingsGridVertical;
 public TableLayoutSettings settingsGridHorizontal;

 void Start()
 {
  for (int i = 0; i < 50; ++i)
   data.Add(new Cell<int> { value = i });

  System.Action<Cell<int>, TestReactiveCollectionView> factory = (i, view) =>
  {
   view.collect = i.Bind(val => { view.name.text = val.ToString(); });
  };

  vertical.PresentInScrollWithReusableViews(data, prefab, settingsVertical, factory);
  horizontal.PresentInScrollWithReusableViews(data, prefab, settingsHorizontal, factory);
  gridHorizontal.PresentInScrollWithReusableViews(data, prefab, settingsGridHorizontal, factory, RUI.GridTableLayout(data.CountCell(), settingsGridHorizontal, 3));
  gridVertical.PresentInScrollWithReusableViews(data, prefab, settingsGridVertical, factory, RUI.GridTableLayout(data.CountCell(), settingsGridVertical, 6));


  // View size grows by 10 per value: value 0 gives 100, value 5 gives 150.
  System.Func<Cell<int>, float> sizeFactory = item => 100 + item.value * 10;
  System.Action<Cell<int>, TestReactiveCollectionView> factoryVariable = (i, view) =>
  {
   var size = sizeFactory(i);
   view.rectTransform.sizeDelta = new Vector2(size, size);
   factory(i, view);
  };

  variableHorizontal.PresentInScrollWithReusableViews(data, prefab, settingsHorizontal, factoryVariable, RUI.VariableViewSizeLayout(data, sizeFactory, settingsHorizontal, connectionSink));
  variableVertical.PresentInScrollWithReusableViews(data, prefab, settingsGridVertical, factoryVariable, RUI.VariableViewSizeLayout(data, sizeFactory, settingsVertical, connectionSink));



  // Reprints every value, each wrapped in spaces, whenever the collection changes.
  data.AsCell().Bind(val => printCollection.text = string.Concat(val.Select(v => " " + v + " ").ToArray()));

  StartCoroutine(TestRemove());
 }



 IEnumerator TestRemove()
 {
  // Gives an index from 0 to Count-1, since the int Random.Range excludes its maximum. Each loop's
  // net change is zero and it dips by at most three, so the count stays near 50 and never reaches
  // zero.
  System.Func<int> random = () => Random.Range(0, data.current.Count);
  System.Action removeRandom = () => data.RemoveAt(random());
  System.Action insertRandom = () =>
   {
    var pos = random();
    // A new cell starts with its position as its value; for example, inserting at 7 gives 7.
    data.Insert(pos, new Cell<int> { value = pos });
   };
  // Rewrites each value to its index; for example, after index 3 is removed, the cell that held 4
  // now holds 3.
  System.Action correct = () => data.current.ForeachWithIndices((item, i) => item.value = i);
  while (true)
  {
   removeRandom();
   correct();
   yield return new WaitForSeconds(2f);
   insertRandom();
   correct();
   yield return new WaitForSeconds(2f);
   insertRandom();
   insertRandom();
   insertRandom();
   correct();
   yield return new WaitForSeconds(2f);
   removeRandom();
   removeRandom();
   removeRandom();
   correct();
  }

 }
}


class TestReactiveCollectionView : ReusableView
{
 public Text name;
}
