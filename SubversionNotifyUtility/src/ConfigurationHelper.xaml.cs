/*
 * Loads the notifier's XML configuration from the folder of the running assembly and shows it in a
 * tree view. The constructor calls ReadConfiguration, which prefers SubversionNotify.cfg over
 * SubversionNotify.xml, deserializes the chosen file with XmlSerializer and binds the result to
 * the tree.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Xml.Serialization;

namespace SubversionNotify.Utility
{
    /// <summary>
    /// Interaction logic for ConfigurationHelper.xaml
    /// </summary>
    public partial class ConfigurationHelper : Window
    {


        /// <summary>
        /// Static, so each ReadConfiguration call replaces the config shared by all instances.
        /// </summary>
        private static subversionNotifyConfig cfg = null;
        private static string BaseFolder = string.Empty;
        public ConfigurationHelper()
        {
            InitializeComponent();


            treeView1.DataContext = ReadConfiguration();
            
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            
        }
        public static subversionNotifyConfig ReadConfiguration()
        {
            string rootPath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().CodeBase);
            // GetDirectoryName on a CodeBase URI leaves a "file:\" prefix, so "file:\C:\Tools"
            // becomes "C:\Tools".
            BaseFolder = rootPath.Replace("file:\\", "");

            String cfgLocation = string.Empty;
            if (File.Exists(BaseFolder + "\\SubversionNotify.cfg")) 
                cfgLocation = BaseFolder + "\\SubversionNotify.cfg";
            else 
                if (File.Exists(BaseFolder + "\\SubversionNotify.xml")) 
                    cfgLocation = BaseFolder + "\\SubversionNotify.xml";
            

            XmlSerializer configReaderSerializer = new XmlSerializer(typeof(subversionNotifyConfig));
            // If neither file exists, cfgLocation stays empty and File.OpenText throws.
            using (StreamReader reader = File.OpenText(cfgLocation))
                cfg = (subversionNotifyConfig)configReaderSerializer.Deserialize(reader);
            
            return cfg;
        }
    }
}
