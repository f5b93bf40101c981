/*
 * Sets SimpleIoc as the CommonServiceLocator provider and registers MainViewModel, which the Main
 * property resolves; SimpleIoc returns the same cached instance on each read.
 */
using GalaSoft.MvvmLight.Ioc;
using CommonServiceLocator;

namespace SelneTra.ViewModel
{  
    public class ViewModelLocator
    {
        public ViewModelLocator()
        {
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);
            SimpleIoc.Default.Register<MainViewModel>();
        }

        public MainViewModel Main
        {
            get
            {
                return ServiceLocator.Current.GetInstance<MainViewModel>();
            }
        }

        public static void Cleanup()
        {
            //not used.
        }
    }
}
