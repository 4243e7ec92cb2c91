/*
 * Parses space-separated text commands into a name and argument pair, logging an error and
 * returning null on empty or malformed input.
 */
using System;

namespace Brarovo.Front.Api.IxleMex.Domain.Helpers
{
    public static class UserMessageFilter
    {
        /// <summary>
        /// Splits on single spaces, so "name &lt;guid&gt;" yields the name and the Guid; a double
        /// space leaves an empty second token that fails Guid parsing, and tokens after the second
        /// are ignored.
        /// </summary>
        public static Tuple<string, Guid> GetBumpCommand(string command, ILog logger)
        {
            if (string.IsNullOrWhiteSpace(command))
            {
                logger.Error($"Command is empty.");
                return null;
            }

            var commands = command.Split(' ');
            if (commands.Length < 2)
            {
                logger.Error($"Invalid command format: {command}.");
                return null;
            }

            if (!Guid.TryParse(commands[1], out var bumpId))
            {
                logger.Error($"Invalid second parameter of the command: {command}.");
                return null;
            }

            return Tuple.Create(commands[0], bumpId);
        }

		/// <summary>
		/// Same checks as GetBumpCommand but without Guid parsing; the second token is returned as
		/// raw text.
		/// </summary>
		public static Tuple<string, string> GetMessageCommand(string command, ILog logger)
		{
			if (string.IsNullOrWhiteSpace(command))
			{
				logger.Error($"Command is empty.");
				return null;
			}

			var commands = command.Split(' ');
			if (commands.Length < 2)
			{
				logger.Error($"Invalid command format: {command}.");
				return null;
			}

			return Tuple.Create(commands[0], commands[1]);
		}
	}
}
