/*
 * Minimal console command that registers itself at startup and answers "test" with one fixed
 * response line.
 */
using UnityEngine;

namespace Utility.DevConsole.Commands
{
	public class TestCommand : DeveloperConsole.Command<TestCommand>
	{
		[RuntimeInitializeOnLoadMethod]
		static void AutoRegister()
		{
			DeveloperConsole.Register(new TestCommand());
		}

		public override void Execute(params string[] args)
		{
			Log ("It work fine man");
		}

		public override bool ValidateArguments(params string[] args)
		{
			// Accepts zero arguments or a single one.
			return (args == null) || (args.Length < 2);
		}

		public override string Description
		{
			get { return "Only test Only test"; }
		}

		public override string Name
		{
			get { return "test"; }
		}

		public override string ShortDescription
		{
			get { return "Only test"; }
		}
	}
}
