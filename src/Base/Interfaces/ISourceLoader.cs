using System.Collections.Generic;
using RALDARA.Types;

namespace LogUtils.Base.Interfaces
{
    /// <summary>
    /// Loader that loads any supported format
    /// </summary>
    public interface ISourceLoader
    {
        /// <summary>
        /// Implementers report the file extensions they accept and the loader for them.
        /// </summary>
        List<string> FileExtensions
        {
            get;
        }

        SourceLoader Loader
        {
            get;
        }
    }
}
