using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using ReadXml_CS;
using Xunit;

public class Form1Tests
{
	const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

	static void Call(Form1 form, string sName, params object[] args)
	{
		typeof(Form1).GetMethod(sName, Private).Invoke(form, args);
	}

	//'Runs the action, closing each message box it opens, and returns their texts
	static List<string> MessageBoxTexts(Action action)
	{
		List<string> texts = new List<string>();
		Timer timer = new Timer();
		timer.Interval = 50;
		timer.Tick += delegate
		{
			foreach (Form box in Application.OpenForms)
			{
				if (!(box is Form1))
				{
					texts.Add((string)box.GetType().GetField("msgbox_text", Private).GetValue(box));
					box.Close();
					return;
				}
			}
		};
		timer.Start();
		try
		{
			action();
		}
		finally
		{
			timer.Dispose();
		}
		return texts;
	}

	[Fact]
	public void ProcessNotesStopsAtABrokenNoteThenShowsClosed()
	{
		Form1 form = new Form1();
		XmlTextReader reader = new XmlTextReader("<Notes>first</Notes><Notes>second</Note><Notes>third</Notes>", XmlNodeType.Element, null);
		Assert.Equal(new[] { "first", "second", "Closed..." }, MessageBoxTexts(() => Call(form, "ProcessNotes", reader)));
	}
}
