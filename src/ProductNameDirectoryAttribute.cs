/*
 * Assembly-level attribute that holds a single product directory name, set once through the
 * constructor and read back unchanged through a get-only property.
 */
using System;

[AttributeUsage(AttributeTargets.Assembly)]
public class ProductNameDirectoryAttribute
    : Attribute
{
    #region Private member
    private string _productNameDirectory;
    #endregion

    #region Constructor
    public ProductNameDirectoryAttribute(string productNameDirectory)
    {
        _productNameDirectory = productNameDirectory;
    }

    #endregion

    #region Public properties
    public string ProductNameDirectory
    {
        get { return _productNameDirectory; }
    }
    #endregion
}
