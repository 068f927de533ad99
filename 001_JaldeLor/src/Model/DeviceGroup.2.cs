using System.Collections.Generic;

namespace JaldeLor.Model {
    /// <summary>
    /// Named, numbered group whose subgroups are kept sorted by int key. The SubGroups setter
    /// replaces the whole list and accepts null.
    /// </summary>
    public class DeviceGroup {
        private string name;
        private int number;
        private SortedList <int,DeviceSubGroup> subGroups;

        public DeviceGroup(string name, int number) {
            this.name = name;
            this.number = number;
            subGroups = new SortedList<int, Model.DeviceSubGroup>();
        }

        public string Name {
            get {
                return name;
            }
            set {
                name = value;
            }
        }
        public int Number {
            get {
                return number;
            }
            set {
                number = value;
            }
        }

        public SortedList<int, DeviceSubGroup> SubGroups {
            get {
                return subGroups;
            }
            set {
                subGroups = value;
            }
        }
    }
}
