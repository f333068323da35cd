/*
 * Creates slot objects from slotPrefab under this object and lays them out by type: evenly divided
 * rows for players, a four-column grid for maps, fixed-size rows for modes, and a configurable
 * vertical stack otherwise. Init either replaces all slots or reuses the existing ones, growing or
 * shrinking the slots array to the requested count. ClearSlots destroys them all.
 */
using System;
using UnityEngine;

public class ObjectList : MonoBehaviour
{
  public enum ListType
  {
    Generic,
    Player,
    Map,
    Mode,
  }

  public GameObject slotPrefab;
  public bool additionalOffset;
  /// <summary>
  /// For Player and Map lists, Init overwrites these offsets from the widget size.
  /// </summary>
  public float firstOffset;
  public float incOffset;
  public float horiOffset;
  public bool fillWidth;
  public GameObject[] slots;
  public ListType type;

  public void Init(int count, bool clearOldSlots = true)
  {
    bool active = gameObject.activeSelf;
    gameObject.SetActive(true);

    // By default every old slot is destroyed and a fresh array is made; with clearOldSlots false,
    // existing slots are kept and repositioned, and new array entries start null.
    if (clearOldSlots && slots != null && slots.Length > 0)
    {
      ClearSlots();
    }

    if (slots == null || slots.Length == 0)
      slots = new GameObject[count];
    else if (count > slots.Length)
      Array.Resize(ref slots, count);

    Vector3 position = Vector3.zero;

    float height = 0;
    float width = 0;

    UIWidget widget = GetComponent<UIWidget>();

    if (type == ListType.Player)
    {
      // Rows split the widget's height evenly with a one-unit gap; e.g. height 400 and count 4
      // give rows of 99 stepping 100, with the first centred at -49.5.
      height = widget.height / count - 1;
      width = 300;
      incOffset = height + 1;
      position.y = -height / 2;
      position.x = 0;
    }
    else if (type == ListType.Map)
    {
      // Four cells and three gaps of one thirtieth of the width fill a row; e.g. width 1200 gives
      // a gap of 40, cells of 270 by 202.5, and steps of 310 across and 242.5 down.
      float size = widget.width / 30f;

      width = (widget.width - (3 * size)) / 4;
      height = width * 0.75f;
      incOffset = height + size;
      horiOffset = width + size;
      position = gameObject.transform.position;
      firstOffset = position.x;
    }
    else
    {
      position.y -= firstOffset;
    }

    for (int i = 0; i < slots.Length; ++i)
    {
      // Slots beyond count are destroyed, and the array is trimmed after the loop.
      if (i >= count)
      {
        if (slots[i] != null)
          Destroy(slots[i]);

        continue;
      }

      if (slots[i] == null)
        slots[i] = Instantiate(slotPrefab);

      slots[i].transform.parent = transform;
      slots[i].transform.localScale = Vector3.one;
      slots[i].transform.localPosition = position;
      
      switch (type)
      {
        case ListType.Player:
          slots[i].GetComponent<UIWidget>().height = (int)height;
          position.y -= incOffset;
          break;
        case ListType.Map:
          slots[i].GetComponent<LobbyMapButton>().backgroundSprite.SetDimensions((int)width, (int)height);
          position.x += horiOffset;
          // After every fourth cell (indexes 3, 7, 11...) the next cell starts a new row at the
          // left offset.
          if (i != 0 && (i + 1) % 4 == 0)
          {
            position.x = firstOffset;
            position.y -= incOffset;
          }
          break;
        case ListType.Mode:
          slots[i].GetComponent<UISprite>().SetDimensions(578, 65);
          position.y -= incOffset;
          break;
        default:
          if (fillWidth)
            slots[i].GetComponent<UIWidget>().width = widget.width;
          // Generic stacks step down by incOffset, plus each slot's own height when
          // additionalOffset is set.
          if (additionalOffset)
            position.y -= slots[i].GetComponent<UIWidget>().height;
          position.y -= incOffset;
          break;
      }
    }

    if (count < slots.Length)
      Array.Resize(ref slots, count);

    // The object's original active state is restored after layout.
    gameObject.SetActive(active);
  }

  public void ClearSlots()
  {
    if (slots == null)
      return;

    foreach (GameObject slot in slots)
      Destroy(slot);

    // Nulling the array makes the next Init allocate a new one.
    slots = null;
  }
}
