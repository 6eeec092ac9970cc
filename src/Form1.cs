using System;

using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Xml;
using System.Text;

namespace ReadXml_CS
{
	/// <summary>
	/// Summary description for Form1.
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TreeView dataTree;
		private System.Windows.Forms.Button ButtonLoad;
		private System.Windows.Forms.CheckBox UseGenericMode;
		private System.Windows.Forms.Button ButtonBlob;
		private Hashtable m_ParentNodes;

		public Form1()
		{	
			m_ParentNodes = new Hashtable();
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.dataTree = new System.Windows.Forms.TreeView();
			this.ButtonLoad = new System.Windows.Forms.Button();
			this.UseGenericMode = new System.Windows.Forms.CheckBox();
			this.ButtonBlob = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// dataTree
			this.dataTree.FullRowSelect = true;
			this.dataTree.HotTracking = true;
			this.dataTree.ImageIndex = -1;
			this.dataTree.Location = new System.Drawing.Point(8, 40);
			this.dataTree.Name = "dataTree";
			this.dataTree.SelectedImageIndex = -1;
			this.dataTree.Size = new System.Drawing.Size(520, 224);
			this.dataTree.TabIndex = 0;
			// ButtonLoad
			this.ButtonLoad.Location = new System.Drawing.Point(432, 8);
			this.ButtonLoad.Name = "ButtonLoad";
			this.ButtonLoad.Size = new System.Drawing.Size(96, 24);
			this.ButtonLoad.TabIndex = 1;
			this.ButtonLoad.Text = "Load...";
			this.ButtonLoad.Click += new System.EventHandler(this.ButtonLoad_Click);
			// UseGenericMode
			this.UseGenericMode.Location = new System.Drawing.Point(16, 16);
			this.UseGenericMode.Name = "UseGenericMode";
			this.UseGenericMode.Size = new System.Drawing.Size(232, 16);
			this.UseGenericMode.TabIndex = 2;
			this.UseGenericMode.Text = "Show information in a generic way ";
			// ButtonBlob
			this.ButtonBlob.Location = new System.Drawing.Point(328, 8);
			this.ButtonBlob.Name = "ButtonBlob";
			this.ButtonBlob.Size = new System.Drawing.Size(96, 24);
			this.ButtonBlob.TabIndex = 3;
			this.ButtonBlob.Text = "From BLOB...";
			this.ButtonBlob.Click += new System.EventHandler(this.ButtonBlob_Click);
			// Form1
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(536, 273);
			this.Controls.Add(this.ButtonBlob);
			this.Controls.Add(this.UseGenericMode);
			this.Controls.Add(this.ButtonLoad);
			this.Controls.Add(this.dataTree);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Name = "Form1";
			this.Text = "Employees Tree";
			this.ResumeLayout(false);

		}

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
            Application.Run(new Form1());
		}

		private void ButtonLoad_Click(object sender, System.EventArgs e)
		{
			FillTree();
		}

		private void FillTree()
		{
			//'Create a SQL query that uses the FOR XML EXPLICIT directive to generate XML. The query retrieves the Employee's ID and Name
			//'as tag <Employee ID=..... </Employee>. It also retrieves BirthDate, City as tag <PersonalData>Birthdate = ...., City =....</PersonalData>
			//'and it retrieves HireDate and Title as <JobData>.... </JobData>. It also retrieves Notes as simple tag <Notes>
			StringBuilder sb = new StringBuilder("");
			sb.Append("SELECT 1 As Tag, NULL AS Parent, employeeid AS [Employee!1!ID],");
			sb.Append("titleofcourtesy + ' ' + lastname + ', ' + firstname AS [Employee!1!Name],");
			sb.Append("NULL AS [PersonalData!2!BirthDate!element], NULL AS [PersonalData!2!City!element],");
			sb.Append("NULL AS [JobData!3!HireDate!element], NULL AS [JobData!3!Title!element],");
			sb.Append("notes AS [Employee!1!Notes!element] FROM Employees ");
			sb.Append("UNION ALL ");
			sb.Append("SELECT 2, 1, employeeid, titleofcourtesy + ' ' + lastname + ', ' + firstname,");
			sb.Append("birthdate,city,hiredate,title,notes FROM Employees ");
			sb.Append("UNION ALL ");
			sb.Append("SELECT 3, 1, employeeid, titleofcourtesy + ' ' + lastname + ', ' + firstname,");
			sb.Append("birthdate,city,hiredate,title,notes FROM Employees ");
			// FOR XML EXPLICIT builds nesting from the Tag and Parent columns and the row order.
			// Each employee gives three rows (tags 1, 2, 3), and sorting by ID keeps them
			// together, so PersonalData and JobData nest under the matching Employee.
			sb.Append("ORDER BY [Employee!1!ID] FOR XML EXPLICIT");

			//'Replace the connection string with an appropriate connection string
			string sConnString = "DATABASE=northwind;SERVER=localhost;UID=sa;";
			string sSQL = sb.ToString();
			SqlConnection conn = new SqlConnection(sConnString);
			SqlCommand cmd = new SqlCommand(sSQL, conn);

			conn.Open();

			XmlReader reader = cmd.ExecuteXmlReader();

			//'Call method to process the XML output
			ProcessXmlData(reader, UseGenericMode.Checked);

			reader.Close();
			conn.Close();
		} //'FillTree

		private void ProcessXmlData(XmlReader reader, bool bUseGenericMode)
		{
			dataTree.Nodes.Clear();
			dataTree.BeginUpdate();
			bool bOnChild = false;
			// Read is skipped while bOnChild is set, because ReadString has already moved the
			// reader onto the next element's start tag.
			while (bOnChild || reader.Read()) 
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					int iCurrLevel = reader.Depth;
					int iParentLevel = iCurrLevel - 1;
					string sElemText = "";

					//'This node has a parent.
					if (m_ParentNodes.ContainsKey(iParentLevel))
					{
						TreeNode parentNode = (TreeNode)m_ParentNodes[iParentLevel];
						sElemText = PrepareOtherDataDisplayText(reader, bUseGenericMode);
						// Keyed by depth, so later elements one level deeper attach to this node.
						// A later sibling at the same depth replaces it.
						m_ParentNodes[iCurrLevel] = parentNode.Nodes.Add(sElemText);
					}
					else
					{
						//'This is a top-level node - Employee node.
						sElemText = PrepareEmployeeDisplayText(reader, bUseGenericMode);
						// Depth -1 is never a key, so depth-0 elements always become roots here.
						m_ParentNodes[iCurrLevel] = dataTree.Nodes.Add(sElemText);
					}
					//'ReadString stops on the start tag of a first child: process that child before reading on
					bOnChild = (reader.NodeType == XmlNodeType.Element && reader.Depth > iCurrLevel);
				} //'XmlNodeType.Element
			}
			dataTree.EndUpdate();
		}

		private string PrepareOtherDataDisplayText(XmlReader reader, bool bUseGenericMode)
		{
			string sElemText = "";
			if (bUseGenericMode)
			{
				string sAttrList = GetAttributeList(reader);
				// Name and attributes are taken before ReadString moves past the element.
				sElemText = String.Format("<{0} {1}>{2}</{0}>", reader.Name, sAttrList, reader.ReadString());
			}
			else
			{
				//'This retrieves the child information
				if (reader.Depth == 1)
				{
					if (reader.Name == "PersonalData")
					{
						//'Text = "Personal Data"
						sElemText = "Personal Data";
						return sElemText;
					}
					if (reader.Name == "JobData")
					{
						//'Text = "Job Data"
						sElemText = "Job Data";
						return sElemText;
					}
					if (reader.Name == "Notes")
					{
						string sNotes = reader.ReadString();
						if (sNotes.Length > 90)
						{
							// A 120-character note becomes 90 characters plus " ...", which is 94.
							// Shorter notes still get the " ..." suffix.
							sNotes = sNotes.Substring(0, 90);
						}
						sElemText = sNotes + " ...";
						return sElemText;
					}
				}
				if (reader.Depth == 2)
				{
					if ((reader.Name == "BirthDate" || reader.Name == "HireDate"))
					{
						DateTime dtDate = Convert.ToDateTime(reader.ReadString());
						// ReadString leaves the reader on the end tag, which has the same name, so
						// reader.Name still gives "BirthDate" or "HireDate". The format gives text
						// like "Tue - Dec 08, 1948".
						sElemText = String.Format("{0}:  {1}", reader.Name, dtDate.ToString("ddd - MMM dd, yyyy"));
					}
					else
					{
						// Arguments are evaluated left to right, so Name is read before ReadString
						// moves the reader.
						sElemText = String.Format("{0}:  {1}", reader.Name, reader.ReadString());
					}
				}
			}
			return sElemText;
		}

		private string PrepareEmployeeDisplayText(XmlReader reader, bool bUseGenericMode)
		{
			string sElemText = "";
			if (bUseGenericMode)
			{
				string sAttrList = GetAttributeList(reader);
				sElemText = String.Format("<{0} {1}>{2}</{0}>", reader.Name, sAttrList, reader.Value);
			}
			else
			{
				//	Attrubutes are "ID" and "Name" in that order
				//	Get the ID out as the first attribute
				reader.MoveToAttribute(0);
				// The attribute order follows the SELECT's column order: ID first, then Name.
				string sEmployeeId = reader.Value;

				//	Get the Name out as the second attribute
				reader.MoveToAttribute(1);
				string sEmployeeName = reader.Value;

				//	Move back to the element now
				reader.MoveToElement();
				// The reader stays on the element, which ProcessXmlData relies on when it checks
				// Depth afterwards.
				sElemText = String.Format("{0}   [{1}]", sEmployeeName, sEmployeeId);
			}
			return sElemText;
		}

		private string GetAttributeList(XmlReader reader)
		{
			string sAttrList = "";
			while (reader.MoveToNextAttribute())
			{
				sAttrList += String.Format("{0}='{1}' ", reader.Name, reader.Value);
			}
			// Returning to the element lets the caller go on to read its content.
			reader.MoveToElement();
			return sAttrList;
		}

		private void ButtonBlob_Click(object sender, System.EventArgs e)
		{
			//'Replace the connection string with an appropriate connection string
			string sConnString = "DATABASE=xmlnet;SERVER=localhost;UID=sa;";
			string sSQL = "SELECT notes FROM employees";
			SqlConnection conn = new SqlConnection(sConnString);
			SqlCommand cmd = new SqlCommand(sSQL, conn);

			conn.Open();

			XmlReader reader = cmd.ExecuteXmlReader();
			ProcessNotes(reader);

			reader.Close();
			conn.Close();
		}

		private void ProcessNotes(XmlReader reader)
		{
			try
			{
				while (reader.Read())
				{
					if (reader.NodeType == XmlNodeType.Text)
					{
						MessageBox.Show(reader.Value);
					}
				}
			}
			catch
			{
			}
			finally 
			{
				// Shown whether or not reading threw.
				MessageBox.Show("Closed...");
			}
		}

	}
}
