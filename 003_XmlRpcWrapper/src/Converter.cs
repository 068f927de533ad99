namespace XmlRpcWrapper
{
    using System;

    /// <summary>
    /// Converts .NET objects to/from XmlRPC values
    /// </summary>
    public class Converter
    {
    }
}
