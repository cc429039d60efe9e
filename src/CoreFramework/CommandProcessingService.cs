using System.Collections.Generic;

namespace CoreFramework
{
	/// <summary>
	/// CommandProcessingService - The main service for handling the execution of commands.
	/// </summary>
	public sealed class CommandProcessingService<T> : Service, IClearable where T : CommandProcessor, new()
	{
		private bool m_canExecuteCommands = false;

		private CommandProcessor m_commandProcessor = null;
		private Queue<Command> m_commands = new Queue<Command>();

		public CommandProcessingService()
		{
			m_commandProcessor = new T();
			// Registering in the constructor means ClearDataService has to be available through
			// GlobalDirector before this service is created.
			RegisterClearable();
		}

		public override void ServiceUpdate()
		{
			TriggerNextCommands();
		}

		public override void OnCompleteInitialisation()
		{
			base.OnCompleteInitialisation();

			// The processor is initialised only after every service has finished initialising, so
			// it can look other services up.
			m_commandProcessor.Initialise();
		}

		/// <summary>
		/// Registers to be cleared from the system
		/// </summary>
		public void RegisterClearable()
		{
			GlobalDirector.Service<ClearDataService>().RegisterClearable(this);
		}

		/// <summary>
		/// Clears all commands
		/// </summary>
		public void ClearData()
		{
			m_commands.Clear();
		}

		/// <summary>
		/// Trigger the next group of commands.
		/// 
		/// It will loop until a command is found to still be executing waiting for a complete.
		/// You must call OnCommandExecuted when you are finished.
		/// </summary>
		public void TriggerNextCommands()
		{
			if (!m_canExecuteCommands)
			{
				return;
			}

			// A command that did not finish instantly blocks the queue until the processor calls
			// OnCommandExecuted.
			if (m_commandProcessor.m_isCommandExecuting)
			{
				return;
			}

			// Grab the next command and process it
			// If it starts executing, we wait for it to complete
			while (m_commands.Count > 0)
			{
				// Get the next command
				Command command = m_commands.Dequeue();

				m_commandProcessor.ExecuteCommand(command);

				// If we're executing that command, stop processing.
				if (m_commandProcessor.m_isCommandExecuting)
				{
					break;
				}
			}
		}

		/// <summary>
		/// When enabled we start executing commands.
		/// Disable when you do something to pause command execution.
		/// </summary>
		/// <param name="enabled"></param>
		public void SetEnabled(bool enabled)
		{
			m_canExecuteCommands = enabled;
		}

		/// <summary>
		/// QueueCommands - Queue a group of commands to execute
		/// </summary>
		/// <param name="commands"></param>
		public void QueueCommands(IList<Command> commands)
		{
			foreach (Command command in commands)
			{
				QueueCommand(command);
			}
		}

		/// <summary>
		/// QueueCommand - Queue a command to execute
		/// </summary>
		/// <param name="command"></param>
		public void QueueCommand(Command command)
		{
			m_commands.Enqueue(command);
		}

		/// <summary>
		/// Returns true or false depending on whether or not the processor is still processing any commands
		/// </summary>
		/// <returns></returns>
		public bool IsCommandBeingProcessed()
		{
			// This checks the queue and whether a dequeued command is still executing.
			return m_commands.Count > 0 || m_commandProcessor.m_isCommandExecuting;
		}
	}
}
