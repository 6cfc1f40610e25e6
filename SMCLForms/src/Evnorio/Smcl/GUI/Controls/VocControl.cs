/*
 * Drop-down list editor for a SmclSimpleNode's value: each visible item's text is paired, by
 * index, with a key held in _Keys. A node type without a default gets a leading blank item whose
 * key is null. The initial selection comes from the node's value, or else from the default. A
 * user-committed selection writes its key back to the node and raises ValueChanged.
 */
using System;
using System.Collections;
using Evnorio.Smcl.DOM;
using Evnorio.Smcl;
using System.Windows.Forms;
using System.Drawing;

namespace Evnorio.Smcl.GUI.Controls
{
  public class VocControl : ComboBox
  {
    /// <summary>
    /// Kept in step with Items, so the same index gives an item's text and its key.
    /// </summary>
    ArrayList _Keys;
    public IComparable SelectedKey
    {
      get
      {
        // Needs SelectedIndex to be 0 or more.
        return (IComparable)_Keys[SelectedIndex];
      }
    }
    SmclSimpleNode _smclNode;
    public delegate void ValueChangeHandler(object sender, EventArgs e);
    public event EventHandler ValueChanged;
    public VocControl(SmclSimpleNode dNode)
    {
      _smclNode = dNode;
      this.DropDownStyle = ComboBoxStyle.DropDownList;
      _Keys = new ArrayList();
      if (dNode.NodeType.DefaultValue == null)
      {
        _Keys.Add(null);
        this.Items.Add("");
      }
      foreach (System.Collections.DictionaryEntry de in dNode.NodeType.Lookup.GetUsableValues(dNode.Text))
      {
        _Keys.Add(de.Key);
        this.Items.Add(de.Value.ToString());
      }
      if (dNode.Value != null)
      {
        SetValue(dNode.Value);
      }
      else
      {
        SetValue(dNode.NodeType.DefaultValue);
      }
    }

    /// <summary>
    /// Returns the pixel width of the widest item text in the control's Font.
    /// </summary>
    public int TextWidth()
    {
      int result = 0;
      Graphics gr = CreateGraphics();
        for (int i = 0; i < _Keys.Count; i++)
        {
          result = Math.Max(result, (int)gr.MeasureString(Items[i].ToString(), Font).Width);
        }
      gr.Dispose();
      return result;
    }
    
    public void SetValue(object Value)
    {
      if (Value == null)
      {
        SelectedIndex = 0;
        return;
      }
      // Index 0 is the fallback and is not checked in the loop, so a value equal to the key at
      // index 0, or matching no key, still ends up at index 0.
      SelectedIndex = 0;
      for (int i = 1; i < _Keys.Count; i++)
      {
        if (_Keys[i].Equals(Value))
        {
          SelectedIndex = i;
          break;
        }
      }
    }

    public bool SetValueByItemName(string strItemName)
    {
      // Spaces are removed and letters are upper-cased with Russian rules on both sides, so "ab c"
      // matches "ABC".
      strItemName = strItemName.Replace(" ", "");
      strItemName = strItemName.ToUpper(new System.Globalization.CultureInfo("ru-RU"));

      // Index 0 is the blank entry only for a field without a default.
      for (int i = _smclNode.NodeType.DefaultValue == null ? 1 : 0; i < Items.Count; i++)
      {
        string s = Items[i].ToString();
        s = s.Replace(" ", "");
        s = s.ToUpper(new System.Globalization.CultureInfo("ru-RU"));

        if (s == strItemName)
        {
          try
          {
            object o = _Keys[i];
            SelectedIndex = i;
            _smclNode.Value = (IComparable)o;
            return true;
          }
          catch (Exception)
          {
            return false;
          }
        }
      }

      // With no match, index 0 is selected and its key is written to the node.
      try
      {
        object o = _Keys[0];
        SelectedIndex = 0;
        _smclNode.Value = (IComparable)o;
      }
      catch (Exception)
      {
      }
      return false;
    }

    protected override void OnSelectionChangeCommitted(EventArgs e)
    {
      base.OnSelectionChangeCommitted(e);
      // Only selections the user commits reach the node here; SetValue changes neither the node
      // nor fires ValueChanged.
      _smclNode.Value = this.SelectedKey;
      if (ValueChanged != null)
      {
        ValueChanged(this, e);
      }
    }
  }
}
