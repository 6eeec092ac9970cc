/*
 * Tests drive Form1's private handlers and helpers through reflection and check what a user would
 * see. Message boxes raised during a call are read and closed by a timer so the blocking call can
 * return, and their texts are compared in order. Loaded trees are flattened into lines indented
 * two spaces per level, so subtrees compare as string lists.
 */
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
		// Exceptions thrown inside the invoked method arrive wrapped in TargetInvocationException.
		typeof(Form1).GetMethod(sName, Private).Invoke(form, args);
	}

	//'Runs the action, closing each message box it opens, and returns their texts
	static List<string> MessageBoxTexts(Action action)
	{
		List<string> texts = new List<string>();
		Timer timer = new Timer();
		timer.Interval = 50;
		// The Windows Forms timer ticks on the UI thread, which the modal box keeps pumping while
		// action() waits.
		timer.Tick += delegate
		{
			foreach (Form box in Application.OpenForms)
			{
				// Any open form other than Form1 is taken to be a box, and its text is read from
				// its private msgbox_text field.
				if (!(box is Form1))
				{
					texts.Add((string)box.GetType().GetField("msgbox_text", Private).GetValue(box));
					box.Close();
					// Only one box is closed per tick, since closing a form changes OpenForms
					// while it is being enumerated.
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
			// Disposing stops the timer, so it cannot close forms after the action ends.
			timer.Dispose();
		}
		return texts;
	}

	static List<string> TreeLines(TreeNodeCollection nodes, string sIndent)
	{
		List<string> lines = new List<string>();
		foreach (TreeNode node in nodes)
		{
			lines.Add(sIndent + node.Text);
			// Children follow their parent with two more spaces, e.g. employee at 0, Personal Data
			// at 2, BirthDate at 4.
			lines.AddRange(TreeLines(node.Nodes, sIndent + "  "));
		}
		return lines;
	}

	//'Clicks Load... with the check box set as given; needs the SQL Server stand-in on sql/
	static List<string> LoadTree(bool bUseGenericMode)
	{
		Form1 form = new Form1();
		((CheckBox)typeof(Form1).GetField("UseGenericMode", Private).GetValue(form)).Checked = bUseGenericMode;
		Call(form, "ButtonLoad_Click", form, EventArgs.Empty);
		return TreeLines(((TreeView)typeof(Form1).GetField("dataTree", Private).GetValue(form)).Nodes, "");
	}

	[Fact]
	public void ProcessNotesStopsAtABrokenNoteThenShowsClosed()
	{
		Form1 form = new Form1();
		// The fragment reader accepts several root elements; the mismatched end tag after "second"
		// must stop processing, so "third" is never shown.
		XmlTextReader reader = new XmlTextReader("<Notes>first</Notes><Notes>second</Note><Notes>third</Notes>", XmlNodeType.Element, null);
		Assert.Equal(new[] { "first", "second", "Closed..." }, MessageBoxTexts(() => Call(form, "ProcessNotes", reader)));
	}

	[Fact]
	public void LoadShowsEachEmployeeWithNotesPersonalDataAndJobData()
	{
		List<string> lines = LoadTree(false);
		// Lines without leading spaces are the top-level employee nodes.
		Assert.Equal(new[] { "Ms. Brook, Alma   [1]", "Mr. Okafor, Tunde   [2]", "Dr. Lindqvist, Eva   [3]" }, lines.FindAll(sLine => !sLine.StartsWith(" ")));
		Assert.Equal(new[] {
			"Ms. Brook, Alma   [1]",
			"  Alma came from R&D to run the northern sales team, and has kept its three largest customer ...",
			"  Personal Data",
			"    BirthDate:  Sun - Mar 14, 1971",
			"    City:  Leeds",
			"  Job Data",
			"    HireDate:  Fri - Jun 01, 2001",
			"    Title:  Sales Manager" }, lines.GetRange(0, 8));
	}

	[Fact]
	public void LoadInGenericModeShowsEveryElement()
	{
		Assert.Equal(new[] {
			"<Employee ID='1' Name='Ms. Brook, Alma' ></Employee>",
			"  <Notes >Alma came from R&D to run the northern sales team, and has kept its three largest customers since she joined in 2001.</Notes>",
			"  <PersonalData ></PersonalData>",
			"    <BirthDate >1971-03-14</BirthDate>",
			"    <City >Leeds</City>",
			"  <JobData ></JobData>",
			"    <HireDate >2001-06-01</HireDate>",
			"    <Title >Sales Manager</Title>" }, LoadTree(true).GetRange(0, 8));
	}

	[Fact]
	public void FromBlobShowsEachNoteThenClosed()
	{
		Form1 form = new Form1();
		Assert.Equal(new[] { "Alma runs the northern sales team.", "Tunde looks after the shops in the south west.", "Closed..." },
			MessageBoxTexts(() => Call(form, "ButtonBlob_Click", form, EventArgs.Empty)));
	}
}
