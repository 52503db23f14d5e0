/*
 * Holds one string for data binding: setting text raises PropertyChanged named "text", so bound
 * WPF controls refresh.
 */
using System.ComponentModel;

namespace SequenceDiagram

	{
		public class tBlock:INotifyPropertyChanged
		{
			private string textValue;
			public string text
			{
				get { return textValue; }
				set 
				{
					{ textValue = value; OnPropertyChanged(new PropertyChangedEventArgs("text")); }
				}
			}
			public event PropertyChangedEventHandler PropertyChanged;
			public void OnPropertyChanged(PropertyChangedEventArgs e)
			{
				// The handler is copied to a local first, so an unsubscribe between the null test
				// and the call cannot make it null.
				PropertyChangedEventHandler h = PropertyChanged; if (h != null) h(this, e);
			}
			protected virtual void OnPropertyChanged(string propertyName = null)
			{
				PropertyChangedEventHandler handler = PropertyChanged;
				if (handler != null) handler(this, new PropertyChangedEventArgs
			   (propertyName));
			}
		}
	}
