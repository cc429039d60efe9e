namespace CoreFramework
{
	/// <summary>
	/// CommandProcessor - A class to handle command execution.
	/// 
	/// For more information see:
	/// - Command.cs
	/// - CommandInterperter.cs
	/// - CommandProcessingService.cs
	/// </summary>
	public abstract class CommandProcessor
	{
		public bool m_isCommandExecuting
		{
			get;
			private set;
		}

		/// <summary>
		/// Initialise - Called on complete initialisation of all games services
		/// Use this in place of a constructor.
		/// </summary>
		public virtual void Initialise()
		{ }

		public void ExecuteCommand(Command command)
		{
			// This command processor is executing commands
			m_isCommandExecuting = true;

			// Try to execute the command, check the results
			bool commandExecutedFinishedInstantly = ExecuteCommandInternal(command);

			// No longer waiting for something to complete
			if(commandExecutedFinishedInstantly)
			{
				m_isCommandExecuting = false;
			}
		}

		/// <summary>
		/// OnCommandExecuted - This must be called when a command returns false from ExecuteCommandInternal
		/// after it is done.
		/// Warning: Only call OnCommandExecuted for custom tasks within the processor, if a task is
		/// not custom it will automatically be called by the processor.
		/// </summary>
		/// <param name="command">Command to execute</param>
		protected void OnCommandExecuted(Command command)
		{
			m_isCommandExecuting = false;
		}

		/// <summary>
		/// ExecuteCommandInternal - Executes the command.
		/// </summary>
		/// <param name="command"></param>
		/// <returns>True if the command finished executing instantly</returns>
		protected abstract bool ExecuteCommandInternal(Command command);
	}
}
