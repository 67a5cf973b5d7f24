/*
 * Manages a parameter set and also records where it came from and, for files, the file path. Its
 * description text and its clones carry both.
 */
using System;
using System.Collections.Generic;
using Bravevia.IMotion.Data;
using Bravevia.IMotion.Lib;

namespace Bravevia.IMotion.Servo
{
    public class ParameterManagement : MultipleSetsParameterManagement<Parameter>, IFileParameterManagement
    {
        public ParameterSource Source { get; set; }

        public string FilePath { get; set; }

        /// <summary>
        /// The file path is inserted only when it is set. With an empty path, a model M, DSP
        /// version 1 and FPGA version 2 give "&lt;source&gt;_M(D:1|F:2)".
        /// </summary>
        public override string Description
        {
            get
            {
                if (string.IsNullOrEmpty(FilePath))
                {
                    return $"{Source.GetDescription()}_{DriveModel}(D:{DSPVersion}|F:{FPGAVersion})";
                }
                return $"{Source.GetDescription()}_{DriveModel}_{FilePath}(D:{DSPVersion}|F:{FPGAVersion})";
            }
        }

        /// <summary>
        /// The base clone applies the axes and the predicate, and Source and FilePath are then
        /// copied onto it. The cast requires the base Clone to return a ParameterManagement.
        /// </summary>
        public override BaseParameterManagement Clone(IEnumerable<byte> axes, Func<IParameter, bool> predicate = null)
        {
            var clone = (ParameterManagement)base.Clone(axes, predicate);
            clone.Source = Source;
            clone.FilePath = FilePath;
            return clone;
        }
    }
}
