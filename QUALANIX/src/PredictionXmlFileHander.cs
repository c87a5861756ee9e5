using System;			//For class XML extensions
using System.Xml;		//For class XML extensions

namespace QUALANIX
{
	/// <summary>
	/// This class wraps one XML settings file, loaded in full when the object is built. Changes
	/// stay in memory until SaveDoc is called.
	/// </summary>
	internal class PredictionXmlFileHander
	{
		#region PRIVATE VARIABLES
		private XmlDocument _xmlDoc;
		private string _xmlFile = String.Empty;
		#endregion

		#region CONSTRUCTOR

		/// <summary>
		/// Public constructor takes the xml file as its one and only argument.
		/// </summary>
		/// <param name="xmlFile"></param>
		public PredictionXmlFileHander(string xmlFile)
		{
			_xmlFile = xmlFile;

			//Load the Xml document
			_xmlDoc = new XmlDocument();
			// With no resolver, external DTDs and entities are never fetched while loading.
			_xmlDoc.XmlResolver = null;
			// A missing or malformed file throws from the constructor, so no instance exists
			// without a loaded document.
			_xmlDoc.Load(_xmlFile);
		}

		#endregion

		#region  PUBLIC METHODS

		#region PUBLIC: Mcmc/Input Node Functions
		/// <summary>
		/// PUBLIC: string GetInputDataNodeValue()
		/// Function returns a path relative to the application install folder (C:\Program Files\QUALANIX\QualityIndicators\V4.2.0). 
		/// Command prompt set to Enginef34\files
		/// </summary>
		/// <returns></returns>
		public string GetInputDataNodeValue()
		{
			// Every relative XPath in these accessors is evaluated from the document element. If
			// the node is absent, SelectSingleNode returns null and the call throws
			// NullReferenceException.
			return _xmlDoc.DocumentElement.SelectSingleNode("Input/Data").InnerXml.ToString();
		}//END OF PUBLIC: string GetInputDataNodeValue()

		/// <summary>
		/// PUBLIC: void SetInputDataNodeValue(string newValue)
		/// </summary>
		/// <param name="newValue"></param>
		/// Function sets a path Relative to the application install folder (C:\Program Files\QUALANIX\QualityIndicators\V4.2.0)
		/// </returns>
		public void SetInputDataNodeValue(string newValue)
		{
			// Assigning InnerXml parses the value as markup, so a value containing < or & must
			// already be escaped, or the parse throws.
			_xmlDoc.DocumentElement.SelectSingleNode("Input/Data").InnerXml = newValue;
		}//END OF PUBLIC: void SetInputDataNodeValue(string newValue)

		/// <summary>
		/// PUBLIC: string GetInputNumberOfPoaIndicatorsValue()
		/// Function returns a path relative to the application install folder (C:\Program Files\QUALANIX\QualityIndicators\V4.2.0). 
		/// Command prompt set to Engine\files34
		/// </summary>
		/// <returns></returns>
		public string GetInputNumberOfPoaIndicatorsValue()
		{
			return _xmlDoc.DocumentElement.SelectSingleNode("Input/NumberOfPoaIndicators").InnerXml.ToString();
		}//END OF PUBLIC: string GetInputNumberOfPoaIndicatorsValue()

		/// <summary>
		/// PUBLIC: void SetInputNumberOfPoaIndicatorsValue(string newValue)
		/// </summary>
		/// <param name="newValue"></param>
		/// Function sets a path Relative to the application install folder (C:\Program Files\QUALANIX\QualityIndicators\V4.2.0)
		/// </returns>
		public void SetInputNumberOfPoaIndicatorsValue(string newValue)
		{
			_xmlDoc.DocumentElement.SelectSingleNode("Input/NumberOfPoaIndicators").InnerXml = newValue;
		}//END OF PUBLIC: void SetInputNumberOfPoaIndicatorsValue(string newValue)

		/// <summary>
		/// PUBLIC: string GetInputRegressionCoefficientsValue()
		/// Function returns a path relative to the application install folder (C:\Program Files\QUALANIX\QualityIndicators\V4.2.0). 
		/// Command prompt set to Engine\Files34
		/// </summary>
		/// <returns></returns>
		public string GetInputRegressionCoefficientsValue()
		{
			return _xmlDoc.DocumentElement.SelectSingleNode("Input/RegressionCoefficients").InnerXml.ToString();
		}//END OF PUBLIC: string GetInputRegressionCoefficientsValue()

		/// <summary>
		/// PUBLIC: void SetInputRegressionCoefficientsValue(string newValue)
		/// </summary>
		/// <param name="newValue"></param>
		/// Function sets a path Relative to the application install folder (C:\Program Files\QUALANIX\QualityIndicators\V4.2.0)
		/// </returns>
		public void SetInputRegressionCoefficientsValue(string newValue)
		{
			_xmlDoc.DocumentElement.SelectSingleNode("Input/RegressionCoefficients").InnerXml = newValue;
		}//END OF PUBLIC: void SetInputRegressionCoefficientsValue(string newValue)
		#endregion

		#region PUBLIC: Output Node Functions
		/// <summary>
		/// PUBLIC: string GetOutputFolderNodeValue()
		/// Function returns a path relative to the application install folder (C:\Program Files\QUALANIX\QualityIndicators\V4.2.0). 
		/// Command prompt set to Mcmc/Output/Folder
		/// </summary>
		/// <returns></returns>
		public string GetOutputFolderNodeValue()
		{
			// Like the Input accessors, this throws when the Output node is absent instead of
			// returning an empty value.
			return _xmlDoc.DocumentElement.SelectSingleNode("Output/Folder").InnerXml.ToString();
		}//END OF PUBLIC: string GetOutputFolderNodeValue()

		/// <summary>
		/// PUBLIC: void SetOutputFolderNodeValue(string newValue)
		/// </summary>
		/// <param name="newValue"></param>
		/// Function sets a path Relative to the application install folder (C:\Program Files\QUALANIX\QualityIndicators\V4.2.0)
		/// </returns>
		public void SetOutputFolderNodeValue(string newValue)
		{
			_xmlDoc.DocumentElement.SelectSingleNode("Output/Folder").InnerXml = newValue;
		}//END OF PUBLIC: void SetOutputFolderNodeValue(string newValue)

		/// <summary>
		/// PUBLIC: string GetOutputIndividualPredictionsNodeValue()
		/// Function returns a path relative to the application install folder (C:\Program Files\QUALANIX\QualityIndicators\V4.2.0). 
		/// Command prompt set to Engine\files34
		/// </summary>
		/// <returns></returns>
		public string GetOutputIndividualPredictionsNodeValue()
		{
			return _xmlDoc.DocumentElement.SelectSingleNode("Output/IndividualPredictions").InnerXml.ToString();
		}//END OF PUBLIC: string GetOutputIndividualPredictionsNodeValue()

		/// <summary>
		/// PUBLIC: void SetOutputIndividualPredictionsNodeValue(string newValue)
		/// </summary>
		/// <param name="newValue"></param>
		/// Function sets a path Relative to the application install folder (C:\Program Files\QUALANIX\QualityIndicators\V4.2.0)
		/// </returns>
		public void SetOutputIndividualPredictionsNodeValue(string newValue)
		{
			_xmlDoc.DocumentElement.SelectSingleNode("Output/IndividualPredictions").InnerXml = newValue;
		}//END OF PUBLIC: void SetOutputIndividualPredictionNodeValue(string newValue)

		/// <summary>
		/// PUBLIC: string GetOutputHospitalIndividualPredictionNodeValue()
		/// Function returns a path relative to the application install folder (C:\Program Files\QUALANIX\QualityIndicators\V4.2.0). 
		/// Command prompt set to Engine\files34
		/// </summary>
		/// <returns></returns>
		public string GetOutputHospitalPredictionsNodeValue()
		{
			return _xmlDoc.DocumentElement.SelectSingleNode("Output/HospitalPredictions").InnerXml.ToString();
		}//END OF PUBLIC: string GetOutputHospitalIndividualPredictionNodeValue()

		/// <summary>
		/// PUBLIC: void SetOutputHospitalPredictionsNodeValue(string newValue)
		/// </summary>
		/// <param name="newValue"></param>
		/// Function sets a path Relative to the application install folder (C:\Program Files\QUALANIX\QualityIndicators\V4.2.0)
		/// </returns>
		public void SetOutputHospitalPredictionsNodeValue(string newValue)
		{
			_xmlDoc.DocumentElement.SelectSingleNode("Output/HospitalPredictions").InnerXml = newValue;
		}//END OF PUBLIC: void SetOutputHospitalPredictionsNodeValue(string newValue)

		/// <summary>
		/// PUBLIC: string GetOutputLogFileNodeValue()
		/// Function returns a path relative to the application install folder (C:\Program Files\QUALANIX\QualityIndicators\V4.2.0). 
		/// Command prompt set to Engine\files34
		/// </summary>
		/// <returns></returns>
		public string GetOutputLogFileNodeValue()
		{
			return _xmlDoc.DocumentElement.SelectSingleNode("Output/LogFile").InnerXml.ToString();
		}//END OF PUBLIC: string GetOutputLogFileNodeValue()

		/// <summary>
		/// PUBLIC: void SetOutputLogFileNodeValue(string newValue)
		/// </summary>
		/// <param name="newValue"></param>
		/// Function sets a path Relative to the application install folder (C:\Program Files\QUALANIX\QualityIndicators\V4.2.0)
		/// </returns>
		public void SetOutputLogFileNodeValue(string newValue)
		{
			_xmlDoc.DocumentElement.SelectSingleNode("Output/LogFile").InnerXml = newValue;
		}//END OF PUBLIC: void SetOutputLogFileNodeValue(string newValue)
		#endregion

		#region PUBLIC: General GetXXX and SetXXX  Functions

		/// <summary>
		/// PUBLIC: bool GetNodeInnerXmlFromVectorIndex(string xPath, int vectorIndex, ref string innerXml)
		/// </summary>
		/// <param name="xPath">The xPath to find the node requested</param>
		/// <param name="vectorIndex">Return the actual Nth position of identical tags (i.e. Element) starting at position 1</param>
		/// <param name="innerXml">Return the InnerXml at the requested xPath and Nth tag position(i.e. Element)</param>
		/// <returns>True/False if node was found within predefined rules</returns>
		public bool GetNodeInnerXmlFromVectorIndex(string xPath, int vectorIndex, ref string innerXml)
		{
			bool nodeFound = false;
			XmlNodeList theNodes = null;
			innerXml = string.Empty;
			int vectorPosition = 1;

			// SelectNodes returns the matches in document order, so vectorIndex counts from 1 in
			// that order.
			theNodes = _xmlDoc.DocumentElement.SelectNodes(xPath);

			if (theNodes != null && theNodes.Count > 0)
			{
				foreach (XmlNode n in theNodes)
				{
					// The position is incremented on every match. Index 3 with two matches returns
					// false and leaves innerXml empty, and index 0 or below never matches.
					if (vectorPosition++ == vectorIndex)
					{
						innerXml = n.InnerXml.ToString();
						nodeFound = true;
						break;
					}
				}
			}
			return nodeFound;
		}//End of PUBLIC: bool GetNodeInnerXmlFromVectorIndex()

		/// <summary>
		/// PUBLIC: bool SetNodeInnerXmlAtVectorIndex(string xPath, int vectorIndex, string innerXml)
		/// </summary>
		/// <param name="strxPath">The xPath to find the node requested</param>
		/// <param name="vectorIndex">Return the actual Nth position of identical tags (i.e. Element) starting at position 1</param>
		/// <param name="innerXml">Specify  the InnerXml  for the request xPath and Nth tag position(i.e. Element)</param>
		/// <returns>True/False if node was found within predefined rules</returns>
		public bool SetNodeInnerXmlAtVectorIndex(string xPath, int vectorIndex, string innerXml)
		{
			bool nodeFound = false;
			XmlNodeList theNodes = null;
			int vectorPosition = 1;

			// Document order decides which match is "1". Reordering Element nodes in the file
			// therefore swaps which seed each one receives.
			theNodes = _xmlDoc.DocumentElement.SelectNodes(xPath);

			if (theNodes != null && theNodes.Count > 0)
			{
				foreach (XmlNode n in theNodes)
				{
					if (vectorPosition++ == vectorIndex)
					{
						// Only the matched node changes, and the new text is parsed as XML, so
						// plain numeric seeds go in unchanged.
						n.InnerXml = innerXml;
						nodeFound = true;
						break;
					}
				}
			}
			return nodeFound;
		}//End of PUBLIC: bool SetNodeInnerXmlAtVectorIndex()

		/// <summary>
		/// PUBLIC: bool GetSingleNodeInnerXml(string xPath, ref string innerXml)
		/// </summary>
		/// <param name="xPath">The xPath to find the node requested</param>
		/// <param name="innerXml">Return innerXml</param>
		/// <returns>True/False if node was found within predefined rules</returns>
		public bool GetSingleNodeInnerXml(string xPath, ref string innerXml)
		{
			bool nodeFound = false;
			XmlNode theNode = null;
			innerXml = string.Empty;

			// Only the first match is used when the XPath selects several nodes.
			theNode = _xmlDoc.DocumentElement.SelectSingleNode(xPath);
			if (theNode != null)
			{
				innerXml = theNode.InnerXml.ToString();
				nodeFound = true;
			}

			return nodeFound;
		}//End of PUBLIC: bool GetSingleNodeInnerXml(string xPath, ref string innerXml)

		#endregion

		#region PUBLIC: SaveXmlDocument
		/// <summary>
		/// Public void SaveDoc()
		/// </summary>
		public void SaveDoc()
		{
			// The file is overwritten in place at the path it was loaded from.
			SaveXmlDocument(_xmlFile);
		}//END OF PUBLIC: SaveDoc()

		/// <summary>
		/// PUBLIC: void SaveDoc(string saveFile)
		/// </summary>
		/// <param name="saveFile"></param>
		public void SaveDoc(string saveFile)
		{
			SaveXmlDocument(saveFile);
		}//END OF PUBLIC: void SaveDoc(string saveFile)
		#endregion

		#endregion

		#region  PRIVATE METHODS

		#region PRIVATE: SaveXmlDocument
		private void SaveXmlDocument(string saveFile)
		{
			//Extension class information
			//https://msdn.microsoft.com/en-us/library/system.xml.xmlwritersettings%28v=vs.110%29.aspx
			//https://msdn.microsoft.com/en-us/library/system.xml.xmlwriter%28v=vs.110%29.aspx
			System.Xml.XmlWriterSettings strXMLWriterSettings = new System.Xml.XmlWriterSettings();
			// The false argument means no byte order mark is written, so the saved file starts
			// directly with the XML declaration.
			System.Text.Encoding utf8EncodingNoBom = new System.Text.UTF8Encoding(false);
			strXMLWriterSettings.Indent = true;
			strXMLWriterSettings.Encoding = utf8EncodingNoBom;
			// If Save throws, Close is never reached and the file handle may stay open until the
			// writer is finalized.
			System.Xml.XmlWriter xmlw = System.Xml.XmlWriter.Create(saveFile, strXMLWriterSettings);
			_xmlDoc.Save(xmlw);

			if (xmlw != null)
			{
				xmlw.Close();
			}
		}//END OF PRIVATE: void SaveXmlDocument()
		#endregion

		#endregion
	}
}
