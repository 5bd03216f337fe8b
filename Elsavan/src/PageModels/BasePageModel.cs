/*
 * Common base for page models, adding tap-lock state to FreshMvvm's page model.
 */
using FreshMvvm;
using Elsavan.Core.Contracts;

namespace Elsavan.PageModels
{
    public class BasePageModel : FreshBasePageModel, ITapLock
    {
        public BasePageModel()
        {
        }
        
        public TapLockVars TapLockVars { get; set; }
    }
}
