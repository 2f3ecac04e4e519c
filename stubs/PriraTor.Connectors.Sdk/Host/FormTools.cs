// Stand-in for the PriraTor connector host's choose-from-list form: prints the numbered list and reads the chosen numbers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using PriraTor.Connectors.Sdk.Client;

namespace PriraTor.Connectors.Sdk.Host
{
	public class FormTools : IFormTools
	{
		private readonly TextReader _input;

		private readonly TextWriter _output;

		public FormTools(TextReader input, TextWriter output)
		{
			_input = input;
			_output = output;
		}

		public ActionResult ShowChooseFromListForm(string title, string prompt, IEnumerable<string> items, IEnumerable<string> selected_items, bool multi_select, out IEnumerable<string> chosen_items, string help_text = null, IntPtr owner_window = default)
		{
			var item_list = items.ToList();
			var result = ShowChooseFromListForm(title, prompt, item_list, default(IEnumerable<int>), multi_select, out IEnumerable<int> chosen_indexes, help_text, owner_window);
			chosen_items = chosen_indexes?.Select(index => item_list[index]).ToList();
			return result;
		}

		// An empty answer cancels; otherwise the answer is the chosen numbers, separated by spaces.
		public ActionResult ShowChooseFromListForm(string title, string prompt, IEnumerable<string> items, IEnumerable<int> selected_indexes, bool multi_select, out IEnumerable<int> chosen_indexes, string help_text = null, IntPtr owner_window = default)
		{
			var item_list = items.ToList();
			_output.WriteLine($"{title}: {prompt}");
			for (var index = 0; index < item_list.Count; index++)
			{
				_output.WriteLine($"{index + 1}. {item_list[index]}");
			}

			while (true)
			{
				_output.WriteLine(multi_select ? "Numbers (empty line cancels):" : "Number (empty line cancels):");
				var answer = _input.ReadLine();
				if (string.IsNullOrWhiteSpace(answer))
				{
					chosen_indexes = null;
					return ActionResult.Cancelled;
				}

				var numbers = answer.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Select(word => int.TryParse(word, out var number) ? number : 0).ToList();
				if (numbers.All(number => number >= 1 && number <= item_list.Count) && (multi_select || numbers.Count == 1))
				{
					chosen_indexes = numbers.Select(number => number - 1).ToList();
					return ActionResult.OK;
				}
			}
		}
	}
}
