/*
 * Carries one ExchMwi to event handlers; a null state makes the constructor throw
 * ArgumentNullException.
 */
using System;

namespace TorroVo.Mwi
{
    class ExchMwiEventArgs : EventArgs
    {
        private readonly ExchMwi _exchMwi;

        public ExchMwi ExchMwi { get { return _exchMwi; } }

        public ExchMwiEventArgs(ExchMwi exchMwi)
        {
            _exchMwi = exchMwi ?? throw new ArgumentNullException("exchMwi");
        }
    }
}
