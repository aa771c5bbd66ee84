/*
 * Lists the owned items of one slot type in a fixed set of rows. _Ready builds all MAX_ROWS rows
 * once. Populate blanks every row, filters the inventory into _itemList and writes each name into
 * the row with the same index, so GetItem(i) matches row i.
 */
using Godot;
using System;
using System.Collections.Generic;

namespace PelroVex;

public partial class EquipList : Control
{
  
  // The maximum number of rows that we can have.
  public const int MAX_ROWS = 10;
  
  [Export]
  Label header;
  [Export]
  PackedScene _rowScene;
  [Export]
  Control _rowParent;
  
  private List<Item> _itemList;
  private List<EquipItemRow> _rowList;
  
  // position settings
  const float _rowX = 11;
  const float _rowY = 8;
  const float _rowSpacingY = 14;
  private string _slottype;
  
  public override void _Ready()
  {
    _itemList = new List<Item>();
    // Rows must exist before Populate or Clear runs, since both index into _rowList.
    CreateRows();
    SetProcess(false);
  }
  
  // Create and position all of our rows
  void CreateRows()
  {
    _rowList = new List<EquipItemRow>();
    for (var i=0; i<MAX_ROWS; i++)
    {
      var row = _rowScene.Instantiate() as EquipItemRow;
      _rowParent.AddChild(row);
      // Rows stack downward from (11, 8), 14 units apart, so row 3 sits at y = 8 + 14 * 3 = 50.
      row.Position = new Vector2(_rowX, _rowY + _rowSpacingY * i);
      _rowList.Add(row);
    }
  }
  
  public void SetHeader(string headertext)
  {
    header.Text = headertext;
  }
  
  public Item GetItem(int index)
  {
    return _itemList[index];
  }
  
  public int ItemCount()
  {
    return _itemList.Count;
  }
  
  public void Populate(string slottype)
  {
    _slottype = slottype; // store this to repopulate
    Clear();
    foreach(string key in Data.Inventory.Keys)
    {
      Item item = Data.Items[key];
      if(item.Type == slottype)
      {
        // Keys with a count of zero or less are skipped.
        if(Data.Inventory[key] > 0)
        {
          _itemList.Add(item);
        }
        
      }
    }
    
    // Rows exist only up to MAX_ROWS; items past ten are not shown.
    for (var i=0; i<_itemList.Count && i<MAX_ROWS; i++)
    {
      _rowList[i].Populate(_itemList[i].Name);
    }
  }
  
  public void Repopulate()
  {
    Populate(_slottype);
  }
  
  void Clear()
  {
    _itemList.Clear();
    for (var i=0; i<MAX_ROWS; i++)
    {
      // An empty name blanks any row that the new list does not refill.
      _rowList[i].Populate("");
    }
  }
}
