using System;
using System.Windows.Forms;
using MisaZo.Events;
using MisaZo.Interfaces;

namespace MisaZo.Types
{
	/// <summary> A command and the key chords that give it, one after another (Ctrl+E, C). </summary>
	public class KeyboardCommand
	{
		public KeyboardCommand()
		{
		}

		public KeyboardCommand(Enum command, params Keys[] keys)
		{
			Command = command;
			Keys = keys;
		}

		public Enum Command { get; set; }

		public Keys[] Keys { get; set; }
	}

	/// <summary> Follows the key chords pressed through a tree of commands (<see cref="_IObservableList_KeyboardCommand_Extensions.ToObservingTree"/>) and raises ProcessCommand when a chord ends a command of type TCommand. </summary>
	public class KeyboardProcessor<TCommand> where TCommand : struct, Enum
	{
		private readonly IDictionaryTree<Keys, KeyboardCommand> _root;
		private IDictionaryTree<Keys, KeyboardCommand> _node;

		public KeyboardProcessor(IDictionaryTree<Keys, KeyboardCommand> commands)
		{
			_root = _node = commands;
		}

		public event EventHandler<ParameterEventArgs<TCommand>> ProcessCommand;

		/// <summary> Whether the key was used: a command handled, or a chord that a longer command goes on from. </summary>
		public bool ProcessKeyDown(Keys modifiers, Keys keyCode)
		{
			var chord = modifiers | keyCode;
			// Modifier keys alone do not move through the tree, so pressing Ctrl between chords
			// keeps the sequence.
			if ((chord & Keys.KeyCode) == Keys.ShiftKey || (chord & Keys.KeyCode) == Keys.ControlKey || (chord & Keys.KeyCode) == Keys.Menu)
				return false;
			if (!_node.TryGetValue(chord, out var next))
			{
				// An unknown chord inside a sequence restarts at the root and is tried once as a
				// first chord: after Ctrl+E, Ctrl+S still runs a Ctrl+S command. At the root the
				// recursion stops.
				if (_node == _root)
					return false;
				_node = _root;
				return ProcessKeyDown(modifiers, keyCode);
			}
			// A node with children waits for the next chord, even if a command also ends there.
			if (next.Count != 0)
			{
				_node = next;
				return true;
			}
			_node = _root;
			// A command of another enum type ends the sequence without the key being used.
			if (!(next.Value?.Command is TCommand command))
				return false;
			var e = new ParameterEventArgs<TCommand>(command) { Handled = true }; // a handler that does not take the command says so (one that returns nothing took it, and the key goes no further)
			ProcessCommand?.Invoke(this, e);
			return e.Handled;
		}
	}
}

public static class _IObservableList_KeyboardCommand_Extensions
{
	/// <summary> The commands as a tree of their key chords, built again whenever the list changes. </summary>
	public static MisaZo.Interfaces.IDictionaryTree<Keys, MisaZo.Types.KeyboardCommand> ToObservingTree(this MisaZo.Interfaces.IObservableList<MisaZo.Types.KeyboardCommand> commands)
	{
		var tree = new MisaZo.Types.DictionaryTree<Keys, MisaZo.Types.KeyboardCommand>();
		void Build(object sender, EventArgs e)
		{
			// The whole tree is rebuilt on each change. Commands with the same chords end on one
			// node, and the later one in the list replaces the earlier.
			tree.Clear();
			foreach (var command in commands)
			{
				MisaZo.Interfaces.IDictionaryTree<Keys, MisaZo.Types.KeyboardCommand> node = tree;
				foreach (var key in command.Keys)
					node = node.GetByKeyOrAdd(key, () => new MisaZo.Types.DictionaryTree<Keys, MisaZo.Types.KeyboardCommand>());
				node.Value = command;
			}
		}
		// Only adding and removing items rebuild the tree.
		commands.ItemAdded += Build;
		commands.ItemRemoved += Build;
		Build(null, EventArgs.Empty);
		return tree;
	}
}
