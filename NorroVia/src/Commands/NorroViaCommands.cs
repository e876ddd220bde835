/*
 * Holds a fixed set of routed UI commands, each created once in the static constructor and exposed
 * through a read-only static property, so that markup and code refer to the same instances. The
 * commands carry no execution logic of their own. Raising one routes it through the element tree
 * until a CommandBinding for that exact instance handles it. None is created with input gestures,
 * so they fire only from elements that are bound to them.
 */
using System.Windows.Input;

namespace NorroVia.Commands
{
    /// <summary>
    /// Class NorroViaCommands
    /// </summary>
    public static class NorroViaCommands
    {
        /// <summary>
        /// Backing fields for the group and configuration commands; each is assigned exactly once,
        /// in the static constructor, and only read afterwards.
        /// </summary>
        private static RoutedUICommand openDetailCommand;
        private static RoutedUICommand openGroupDetailCommand;
        private static RoutedUICommand chooseGroupCommand;
        private static RoutedUICommand dynamicNewGroupCommand;
        private static RoutedUICommand copyConfigCommand;
        private static RoutedUICommand pasteConfigCommand;
        private static RoutedUICommand groupRenameCommand;

        /// <summary>
        /// Backing fields for the algorithm commands, including the one whose name lacks the
        /// Command suffix.
        /// </summary>
        private static RoutedUICommand algoNewCommand;
        private static RoutedUICommand algoAddToCommand;
        private static RoutedUICommand algoRemoveFromCommand;
        private static RoutedUICommand kindAlgoRemoveFromCommand;
        private static RoutedUICommand algoView;

        /// <summary>
        /// Backing fields for the two log commands; like every field here they are filled by the
        /// static constructor, which the runtime runs before any property is read.
        /// </summary>
        private static RoutedUICommand logResetCommand;
        private static RoutedUICommand logReadCommand;

        private static RoutedUICommand propertiesShowCommand;

        private static RoutedUICommand showDifferenciesCommand;

        private static RoutedUICommand ignoreToggleCommand;

        private static RoutedUICommand switchToRegistered;

        /// <summary>
        /// Runs once, before the first access to any member, so every property below returns a
        /// non-null command that stays the same for the life of the process.
        /// </summary>
        static NorroViaCommands()
        {
            // Each RoutedUICommand takes display text, a name and typeof(NorroViaCommands) as
            // owner type; text and name get the same string here, and a MenuItem with no Header of
            // its own shows the command's Text.
            openDetailCommand = new RoutedUICommand("open", "open", typeof(NorroViaCommands));
            openGroupDetailCommand = new RoutedUICommand("openg", "openg", typeof(NorroViaCommands));
            chooseGroupCommand = new RoutedUICommand("group", "group", typeof(NorroViaCommands));
            dynamicNewGroupCommand = new RoutedUICommand("dynNewGroup", "dynNewGroup", typeof(NorroViaCommands));
            pasteConfigCommand = new RoutedUICommand("paste", "paste", typeof(NorroViaCommands));
            copyConfigCommand = new RoutedUICommand("copy", "copy", typeof(NorroViaCommands));
            groupRenameCommand = new RoutedUICommand("rename", "rename", typeof(NorroViaCommands));

            // Algorithm commands; creation order does not matter since none refers to another.
            algoNewCommand = new RoutedUICommand("algoNew", "algoNew", typeof(NorroViaCommands));
            algoView = new RoutedUICommand("algoView", "algoView", typeof(NorroViaCommands));
            algoAddToCommand = new RoutedUICommand("algoAdd", "algoAdd", typeof(NorroViaCommands));
            algoRemoveFromCommand = new RoutedUICommand("algoRemoveFrom", "algoRemoveFrom", typeof(NorroViaCommands));
            kindAlgoRemoveFromCommand = new RoutedUICommand(" kindAlgoRemoveFrom", " kindAlgoRemoveFrom", typeof(NorroViaCommands));

            // Log commands, created the same way with identical text and name.
            logResetCommand = new RoutedUICommand("logreset", "logreset", typeof(NorroViaCommands));
            logReadCommand = new RoutedUICommand("logRead", "logRead", typeof(NorroViaCommands));

            // Commands for showing properties and differences.
            propertiesShowCommand = new RoutedUICommand("propertiesShow", "propertiesShow", typeof(NorroViaCommands));
            showDifferenciesCommand = new RoutedUICommand("differencies", "differencies", typeof(NorroViaCommands));

            // Single toggle command; any toggling state lives in whatever handles it, since the
            // command holds none.
            ignoreToggleCommand = new RoutedUICommand("ignore", "ignore", typeof(NorroViaCommands));

            // Exposed below through the property SiwtchToRegistered, spelled as it stands.
            switchToRegistered = new RoutedUICommand("swithToRegistered", "switchToRegistered", typeof(NorroViaCommands));

        }

        /// <summary>
        /// Each getter returns the shared instance rather than a new one; routing compares command
        /// instances, so a CommandBinding registered against this property matches the command
        /// raised through the same property anywhere in the application.
        /// </summary>
        public static RoutedUICommand ShowDifferenciesCommand
        {
            get
            {
                return showDifferenciesCommand;
            }
        }

        public static RoutedUICommand OpenDetailCommand
        {
            get
            {
                return openDetailCommand;
            }
        }

        public static RoutedUICommand OpenGroupDetailCommand
        {
            get
            {
                return openGroupDetailCommand;
            }
        }

        public static RoutedUICommand ChooseGroupCommand
        {
            get
            {
                return chooseGroupCommand;
            }
        }

        public static RoutedUICommand DynamicNewGroupCommand
        {
            get
            {
                return dynamicNewGroupCommand;
            }
        }

        public static RoutedUICommand CopyConfigCommand
        {
            get
            {
                return copyConfigCommand;
            }
        }

        public static RoutedUICommand PasteConfigCommand
        {
            get
            {
                return pasteConfigCommand;
            }
        }

        public static RoutedUICommand GroupRenameCommand
        {
            get
            {
                return groupRenameCommand;
            }
        }

        public static RoutedUICommand AlgoNewCommand
        {
            get
            {
                return algoNewCommand;
            }
        }

        public static RoutedUICommand AlgoView
        {
            get
            {
                return algoView;
            }
        }

        public static RoutedUICommand AlgoAddToCommand
        {
            get
            {
                return algoAddToCommand;
            }
        }

        public static RoutedUICommand AlgoRemoveFromCommand
        {
            get
            {
                return algoRemoveFromCommand;
            }
        }

        public static RoutedUICommand KindAlgoRemoveFromCommand
        {
            get
            {
                return kindAlgoRemoveFromCommand;
            }
        }

        public static RoutedUICommand LogResetCommand
        {
            get
            {
                return logResetCommand;
            }
        }

        public static RoutedUICommand LogReadCommand
        {
            get
            {
                return logReadCommand;
            }
        }

        public static RoutedUICommand PropertiesShowCommand
        {
            get
            {
                return propertiesShowCommand;
            }
        }

        public static RoutedUICommand IgnoreToggleCommand
        {
            get
            {
                return ignoreToggleCommand;
            }
        }

        /// <summary>
        /// Markup must refer to this property by its name as written, SiwtchToRegistered, not by
        /// the field's spelling.
        /// </summary>
        public static RoutedUICommand SiwtchToRegistered
        {
            get
            {
                return switchToRegistered;
            }
        }

    }
}
