/*
 * Per-node data for tree views. It holds an arbitrary payload, a population mode and a pending
 * population, the last searched text, a visibility state and a separate list of child TreeNodes.
 * NodeTag adds a value-typed Type discriminator.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MisaZo.Win.Forms.Enums;

namespace MisaZo.Win.Forms.Types
{
  public abstract class NodeTagBase
  {
    public NodeTagBase()
    {
      Nodes = new List<TreeNode>();
    }
    public Object Data { get; set; }

    public NodePopulationMode PopulationMode { get; set; }

    public NodePopulation Population { get; set; }

    public String SearchedText { get; set; }

    public NodeVisibility Visibility { get; set; }

    public IList<TreeNode> Nodes { get; set; }
  }

  public class NodeTag<TType> : NodeTagBase
    where TType : struct
  {
    public NodeTag()
    {

    }

    public TType Type { get; set; }
  }
}
