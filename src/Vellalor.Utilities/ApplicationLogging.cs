/*
 * Keeps one process-wide logger factory: SetLoggerFactory must run before Factory is read, and
 * each later call replaces the stored one.
 */
using System;
using Microsoft.Extensions.Logging;


namespace Vellalor.Utilities;


public static class ApplicationLogging
{
    private static ILoggerFactory? _factory;

    public static void SetLoggerFactory(ILoggerFactory factory) 
    { 
        _factory = factory; 
    }

    public static ILoggerFactory Factory
    {
        get
        {
            // Reading Factory before any factory is set throws rather than returning null.
            if (_factory == null)
            {
                throw new Exception($"{nameof(ILoggerFactory)} must first be provided to SetLoggerFactory() before this property can be accessed.");
            }
            return _factory;
        }
    }
}
