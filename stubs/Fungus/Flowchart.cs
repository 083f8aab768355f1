// Fungus replacement (compiled into the game assembly): Flowchart and Block, which run commands in order on the frame loop.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Fungus
{
	/// <summary>Holds the Blocks on its GameObject and starts them by name, index or message.</summary>
	public class Flowchart : MonoBehaviour
	{
		public Block FindBlock(string blockName)
		{
			foreach (var block in GetComponents<Block>())
			{
				if (block.BlockName == blockName) return block;
			}
			return null;
		}

		/// <summary>Runs the block from commandIndex; false when the block is missing or already running.</summary>
		public bool ExecuteBlock(Block block, int commandIndex = 0)
		{
			if (block == null)
			{
				Debug.LogError("Flowchart " + name + ": no block to execute");
				return false;
			}
			return block.Execute(commandIndex);
		}

		/// <summary>Starts every block of this flowchart that listens for the message.</summary>
		public void SendFungusMessage(string message)
		{
			foreach (var block in GetComponents<Block>())
			{
				if (block.MessageReceived == message) ExecuteBlock(block);
			}
		}
	}

	/// <summary>
	/// A named list of commands on the flowchart's GameObject. It enters each command in turn and
	/// waits, a frame at a time, until that command calls Continue.
	/// </summary>
	public class Block : MonoBehaviour
	{
		public string BlockName = string.Empty;

		/// <summary>The message (Flowchart.SendFungusMessage) that starts this block; empty for none.</summary>
		public string MessageReceived = string.Empty;

		public List<Command> CommandList = new List<Command>();

		private bool running;

		public bool Execute(int commandIndex)
		{
			if (running)
			{
				Debug.LogWarning("Block " + BlockName + " is already running");
				return false;
			}
			running = true;
			StartCoroutine(Run(commandIndex));
			return true;
		}

		private IEnumerator Run(int commandIndex)
		{
			for (var i = commandIndex; i < CommandList.Count; i++)
			{
				var command = CommandList[i];
				command.ParentBlock = this;
				command.CommandIndex = i;
				command.IsExecuting = true;
				command.OnEnter();
				while (command.IsExecuting) yield return null;
			}
			running = false;
		}

		private void OnDisable()
		{
			// The engine stops the block's coroutine with its GameObject.
			running = false;
		}
	}
}
