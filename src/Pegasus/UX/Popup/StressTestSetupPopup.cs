/*
 * A stress-test popup. The user enters a unit count, and the spawn button passes it to the
 * UnitSpawner supplied through SetUnitSpawner and switches from the setup view to the test view;
 * the clear button reverses both. Update averages the frame rate over FpsUpdateInterval seconds
 * and refreshes the fps and character-count labels.
 */
using QuareTor.Sdk.UX.Popup;
using Pegasus.Utils;
using TMPro;
using UnityEngine;

namespace Pegasus.UX.Popup
{
	public class StressTestSetupPopup : PopupBase
	{
		[SerializeField] 
		private TMP_InputField _inputText;

		[SerializeField] 
		private TextMeshProUGUI _fpsText;

		[SerializeField]
		private TextMeshProUGUI _characterAmountText;

		[SerializeField]
		private GameObject _setupRoot;

		[SerializeField]
		private GameObject _testRoot;

		private UnitSpawner _unitSpawner;

		float _accum = 0; 
		int _frames = 0;  
		float _timeleft; 

		public float FpsUpdateInterval = 1f;
		string _fpsString = "--";
		
		public override void OnOpen()
		{
			_inputText.text = string.Empty;
		}

		internal void SetUnitSpawner(UnitSpawner spawner)
		{
			_unitSpawner = spawner;
		}

		public void OnSpawnButtonClicked()
		{
			// SetUnitSpawner must have been called first; int.Parse throws on text that is not an
			// integer, including the empty text set in OnOpen.
			_unitSpawner.UnitCount = int.Parse(_inputText.text);
			_unitSpawner.StartSpawnUnits();
			_setupRoot.SetActive(false);
			_testRoot.SetActive(true);
		}

		public void OnClearButtonClicked()
		{
			_unitSpawner.ClearUnits();
			_setupRoot.SetActive(true);
			_testRoot.SetActive(false);
		}
		
		void Start()
		{
			_timeleft = FpsUpdateInterval;
		}

		private void Update()
		{
			_timeleft -= Time.deltaTime;
			// Adds one instant rate per frame; with timeScale 1 and deltaTime 0.02 each frame adds
			// 50, so the average shows 50.0 fps.
			_accum += Time.timeScale / Time.deltaTime;
			++_frames;

			// Interval ended - update GUI text and start new interval
			if( _timeleft <= 0.0 )
			{
				_fpsString = string.Format("{0:F1} fps", _accum/_frames); 
				_fpsText.text = "FPS: " + _fpsString;
				_timeleft = FpsUpdateInterval;
				_accum = 0.0F;
				_frames = 0;

				// Unity's object bool check skips the count label while no spawner is set or after
				// it has been destroyed.
				if (_unitSpawner)
				{
					_characterAmountText.text = string.Format("Characters: {0}", _unitSpawner.GetActualUnitCount());
				}
			}
		}
	}
}
