using System.Xml;
using System.Xml.Schema;
using System.IO;

namespace DalleMex.MasterIndexManager
{
	//Validation Status Class
#if VALIDATION_STATUS_CLASS // left out of the build: GlobalEnums.cs holds the fuller ValidationStatus
	public class ValidationStatus
	{
		public bool Passed;
		public string ErrorMessages;
	}
#endif
	//Validation Agent class
	public class Validator
	{
		private string _validationErrors = string.Empty;
		private XmlTextReader xmlReader = null;
		private XmlValidatingReader vReader = null;
		private bool _valid;
		public ValidationStatus Validate(object xml,XmlSchemaCollection schemaCol,string[] dtdInfo)
		{
			_valid = true;
			
			try
			{
				if (xml is StringReader)
					xmlReader = new XmlTextReader((StringReader)xml);
 
				if (xml is string)
					xmlReader = new XmlTextReader((string)xml);

				if (dtdInfo != null && dtdInfo.Length > 0)
				{
					XmlParserContext context = new XmlParserContext(null, null, dtdInfo[0], "", dtdInfo[1], "", dtdInfo[1], "", XmlSpace.Default);
					xmlReader.MoveToContent();
					vReader = new XmlValidatingReader(xmlReader.ReadOuterXml(),XmlNodeType.Element,context);
					vReader.ValidationType = ValidationType.DTD;
				}
				else
				{
					vReader = new XmlValidatingReader(xmlReader);
					vReader.ValidationType = ValidationType.Auto;
					if (schemaCol != null)
					{
						vReader.Schemas.Add(schemaCol);
					}
				}
				vReader.ValidationEventHandler += new ValidationEventHandler(ValidationCallBack);
 
				do {} while (vReader.Read());
			}
			catch
			{
				_valid = false;
			}
			finally
			{
				if (xmlReader != null) {xmlReader.Close();}
				if (vReader != null) {vReader.Close();}
			}
            
			return new ValidationStatus(){ Passed=_valid,  ErrorMessages=_validationErrors};
		}
  
		//Record validation errors.
		private void ValidationCallBack(object sender, ValidationEventArgs args)
		{
			_valid = false;
			_validationErrors = args.Message + " Line: " + xmlReader.LineNumber + " Column:" + xmlReader.LinePosition + "\n\n";
		}
	}
}
