/*
 * Sixteen classes of identical shape each hold two strings, pt and en, which
 * System.Xml.Serialization reads from and writes to XML attributes of those same names. They share
 * no base type or interface, so each is a separate serialization type, and changing one class's
 * members leaves the other fifteen unchanged.
 */
using System.Xml.Serialization;

namespace time.track;

public class HelpXMLAuxiliarTables
{
	/// <summary>
	/// If an element has no pt attribute, deserialization leaves this property null rather than
	/// empty, so code reading it must handle null.
	/// </summary>
	[XmlAttribute("pt")]
	public string pt { get; set; }

	/// <summary>
	/// The attribute name is matched case-sensitively, so an attribute written as "EN" would not
	/// fill this property.
	/// </summary>
	[XmlAttribute("en")]
	public string en { get; set; }
}
public class HelpXMLDepartmentsEdit
{
	[XmlAttribute("pt")]
	public string pt { get; set; }

	[XmlAttribute("en")]
	public string en { get; set; }
}
public class HelpXMLCostCentersEdit
{
	[XmlAttribute("pt")]
	public string pt { get; set; }

	[XmlAttribute("en")]
	public string en { get; set; }
}
public class HelpXMLRepAllEmployeesDetails
{
	[XmlAttribute("pt")]
	public string pt { get; set; }

	[XmlAttribute("en")]
	public string en { get; set; }
}
public class HelpXMLRepEmployeesDetails
{
	[XmlAttribute("pt")]
	public string pt { get; set; }

	[XmlAttribute("en")]
	public string en { get; set; }
}
public class HelpXMLRepEmployeesSchedules
{
	[XmlAttribute("pt")]
	public string pt { get; set; }

	[XmlAttribute("en")]
	public string en { get; set; }
}
public class HelpXMLRepAllEmployeesWorkHours
{
	[XmlAttribute("pt")]
	public string pt { get; set; }

	[XmlAttribute("en")]
	public string en { get; set; }
}
/// <summary>
/// Like the other classes here, this one relies on the implicit public parameterless constructor
/// that XmlSerializer needs, so adding only a constructor with parameters would stop
/// deserialization.
/// </summary>
public class HelpXMLRepAllEmployeesWorkHoursVh
{
	[XmlAttribute("pt")]
	public string pt { get; set; }

	[XmlAttribute("en")]
	public string en { get; set; }
}
public class HelpXMLEmplMonthWorkResume
{
	[XmlAttribute("pt")]
	public string pt { get; set; }

	[XmlAttribute("en")]
	public string en { get; set; }
}
public class HelpXMLRepAllEmployeesExtraHours
{
	[XmlAttribute("pt")]
	public string pt { get; set; }

	[XmlAttribute("en")]
	public string en { get; set; }
}
public class HelpXMLRepEmployeesExtraHoursParam
{
	[XmlAttribute("pt")]
	public string pt { get; set; }

	[XmlAttribute("en")]
	public string en { get; set; }
}
public class HelpXMLRepEmplExtraHoursNightShift
{
	[XmlAttribute("pt")]
	public string pt { get; set; }

	[XmlAttribute("en")]
	public string en { get; set; }
}
public class HelpXMLRepAllEmployeesVacacions
{
	[XmlAttribute("pt")]
	public string pt { get; set; }

	[XmlAttribute("en")]
	public string en { get; set; }
}
public class HelpXMLRepAllEmployeesAbsences
{
	[XmlAttribute("pt")]
	public string pt { get; set; }

	[XmlAttribute("en")]
	public string en { get; set; }
}
public class HelpXMLRepAllEmployeesAbsencesTypes
{
	[XmlAttribute("pt")]
	public string pt { get; set; }

	[XmlAttribute("en")]
	public string en { get; set; }
}
public class HelpXMLRepAllEmployeesAbsencesAllYear
{
	[XmlAttribute("pt")]
	public string pt { get; set; }

	/// <summary>
	/// When this property is null at serialization, the attribute is left out of the output rather
	/// than written empty.
	/// </summary>
	[XmlAttribute("en")]
	public string en { get; set; }
}
