/*
 * Holds one production tally (passed and total counts, with an optional target) for a parameter,
 * and raises change notifications so a bound view can refresh. Setting Passed or Count also
 * announces Yield, because Yield is computed from those two counts and has no setter of its own.
 * SetField raises a notification only when the value actually changes.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace ElvoZo.View.ProductionData
{
    public class ProdData : INotifyPropertyChanged
    {
        int passed;
        int count;
        int? target;

        public event PropertyChangedEventHandler PropertyChanged;
        
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
        
        protected bool SetField<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        public object Parameter { get; private set; }
        public int Passed
        {
            get { return passed; }
            set
            {
                // Yield is announced even when SetField finds the same value and raises nothing
                // for Passed.
                SetField(ref passed, value, "Passed");
                OnPropertyChanged("Yield");
            }
        }
        public int Count
        {
            get { return count; }
            set
            {
                SetField(ref count, value, "Count");
                OnPropertyChanged("Yield");
            }
        }
        public int? Target
        {
            get { return target; }
            set
            {
                SetField(ref target, value, "Target");
            }
        }
     
        /// <summary>
        /// Divides as float, so 45 passed of 50 gives 0.9; with count 0 the result is NaN for 0
        /// passed or positive infinity otherwise, not an exception.
        /// </summary>
        public double Yield { get { return (float)passed / (float)count; } }

        public ProdData(object param, int? target)
        {
            Parameter = param;
            Target = target;
        }
        public ProdData(object param, int passed, int count)
        {
            Parameter = param;
            Passed = passed;
            Count = count;
            // Target already defaults to null, so this assignment changes nothing and raises no
            // notification.
            Target = null;
        }

    }
}
