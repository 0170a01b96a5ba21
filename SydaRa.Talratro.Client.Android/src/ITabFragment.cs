/*
 * Declares the two callbacks a tab fragment gets when it appears and disappears.
 */
namespace SydaRa.Talratro.Client.Android
{
	public interface ITabFragment
	{
		void OnAppear();

        void OnDisappear();
	}
}
