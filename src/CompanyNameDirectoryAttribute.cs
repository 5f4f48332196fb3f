/*
 * Assembly-level attribute that holds a single company directory name, set once through the
 * constructor and read back unchanged through a get-only property.
 */
using System;

[AttributeUsage(AttributeTargets.Assembly)]
public class CompanyNameDirectoryAttribute
    : Attribute
{
    #region Private member
    private string _companyNameDirectory;
    #endregion

    #region Constructor
    public CompanyNameDirectoryAttribute(string companyNameDirectory)
    {
        _companyNameDirectory = companyNameDirectory;
    }

    #endregion

    #region Public properties
    public string CompanyNameDirectory
    {
        get { return _companyNameDirectory; }
    }
    #endregion
}
