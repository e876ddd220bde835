namespace NorroVia.ViewModels
{
    /// <summary>
    /// The name of one group, as menus and group views show it.
    /// </summary>
    public class GroupNameViewModel : ViewModelBase
    {
        private string name;

        public string Name
        {
            get { return name; }
            set
            {
                if (value != name)
                {
                    name = value;
                    OnPropertyChanged("Name");
                    OnPropertyChanged("Title");
                }
            }
        }

        /// <summary>
        /// The title of the group's window.
        /// </summary>
        public string Title
        {
            get { return "Group " + name; }
        }
    }
}
