/*
 * Runs a timed random roulette on one level slot of the level selector. While it is active, it
 * keeps swapping the slot to random catalog songs, paced by the director clock and the delay
 * curve, and it flags the choosing pins. OnEnable captures the slot's real song and play state and
 * blocks play. Each director timeout shows another song and reschedules until the duration passes,
 * and then the component deactivates itself. OnDisable then either freezes the elapsed time so the
 * run can resume later or, once finished, marks the album track chosen, saves, and restores the
 * real song and play state.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[AddComponentMenu("Uber/UI/MainMenu/MainMenuChefChooser")]
public class MainMenuChefChooser : MonoBehaviour {
    [Tooltip("How long to randomly choose chefs, in seconds.")]
    public float            duration = 7;
    [Tooltip("How long to pause on a given chef as time proceeds.")]
    public AnimationCurve   delay;
    [Tooltip("Flashed after each new chef is chosen.")]
    public GameObject       tick = null;
    [Tooltip("Flashed after finishing the selection process.")]
    public GameObject       ding = null;
    [Tooltip("Level icon/avatar label for enabling 'choosing' behavior.")]
    public Label            choosing = null;

    public Catalog          catalog;
    public MainMenuLevelSelector levelSelector;
    public Album            album;

    /// <summary>
    /// Holds an absolute director time while running, elapsed seconds while paused mid-run, and
    /// null before a run and once a run has finished.
    /// </summary>
    private int?            _level;
    private float?          _startTime;
    private bool            _couldPlay;
    private Catalog.Song    _actualSong;
    /// <summary>
    /// Every pin switched on while choosing, kept so that all of them can be switched off later
    /// even if they no longer sit under the roots that are searched.
    /// </summary>
    private HashSet<Pin>    _chosen = new HashSet<Pin>();

    void OnEnable() {
        Director dir = Nexus.Get<Director>();

        if (_startTime.HasValue) {
            // If reactivating, restore our start time.
            _startTime = dir.now - _startTime.Value;
        }
        else {
            // Otherwise, capture a new level and start fresh.
            _level = levelSelector.currentLevelIndex;
            _startTime = dir.now;
            _couldPlay = levelSelector.canPlay;
            _actualSong = levelSelector.GetLevel(_level.Value);
        }

        levelSelector.canPlay = false;

        ShowRandomChef();
        ScheduleDirectorTimeout();
    }

    void OnDisable() {
        if (_startTime.HasValue) {
            // If being disabled because the director is pausing or because
            // the whole object is getting turned off, keep our relative timing
            // state around so we can pick back up afterwards.
            _startTime = Nexus.Client<Director>.self.now - _startTime;
            Nexus.Client<Director>.self.CancelAction(this);
        }
        else {
            // Otherwise, remove the animation overriding.
            Album.Track t = album.tracks[_level.Value];
            t.chosen = true;
            album.tracks[_level.Value] = t;
            album.Save();

            levelSelector.canPlay = _couldPlay;
            levelSelector.SetLevel(_level.Value, _actualSong);
        }

        PushChoosingFlag(false);
    }

    /// <summary>
    /// Forwards the director's scheduled callback to whichever chooser was stored last; one
    /// instance is shared by all choosers.
    /// </summary>
    private class DirectorGlue : IAction<object> {
        public MainMenuChefChooser chooser;
        void IAction<object>.Eval(object arg) {
            chooser.OnDirectorTimeout();
        }
    }
    private static DirectorGlue _directorGlue = new DirectorGlue();

    void ScheduleDirectorTimeout() {
        var dir = Nexus.Get<Director>();
        _directorGlue.chooser = this;
        // Normalised progress through the run: with duration 7 and 3.5 s elapsed, t is 0.5, and
        // the curve's value at 0.5 is the pause before the next swap.
        float t = (dir.now - _startTime.Value) / duration;
        float d = delay.Evaluate(t);
        dir.ScheduleAction(dir.now + d, this, _directorGlue);
    }

    void OnDirectorTimeout() {
        // Callbacks are ignored while inactive, so a paused run does not swap songs; OnEnable
        // schedules a fresh timeout on resume.
        if (!isActiveAndEnabled)
            return;

        ShowRandomChef();

        Director dir = Nexus.Get<Director>();

        // Clearing _startTime before deactivating sends OnDisable down its finishing branch
        // instead of saving elapsed time.
        if (_startTime.Value + duration < dir.now) {
            _startTime = null;
            if (ding) {
                ding.SetActive(true, this);
                ding.SetActive(false, this);
            }

            gameObject.SetActive(false, this);
        }
        else {
            ScheduleDirectorTimeout();
        }
    }

    void ShowRandomChef() {
        // Choose a different song to show.
        Catalog.Song cur = levelSelector.GetLevel(_level.Value);
        Catalog.Song cand;

        do {
            // Redraws until the song differs from the one shown, so each tick visibly changes the
            // slot.
            cand = catalog.songs[UnityEngine.Random.Range(0,
                catalog.songs.Length)];
        } while (cand == cur);

        // Show it at this level.
        PushChoosingFlag(false);
        levelSelector.SetLevel(_level.Value, cand);
        PushChoosingFlag(true);

        // Click, maybe.
        if (tick) {
            tick.SetActive(true, this);
            tick.SetActive(false, this);
        }
    }

    private void PushChoosingFlag(bool isChoosing) {
        Transform level = levelSelector.levelRadio.transform.GetChild(_level.Value);
        foreach (Pin pin in Pin.Find(choosing, level)) {
            pin.gameObject.SetActive(isChoosing, this);
            if (isChoosing)
                _chosen.Add(pin);
        }

        foreach (Pin pin in Pin.Find(choosing, levelSelector.levelAvatarRoot)) {
            pin.gameObject.SetActive(isChoosing, this);
            if (isChoosing)
                _chosen.Add(pin);
        }

        foreach (Pin pin in Pin.Find(choosing, levelSelector.levelTitleRoot)) {
            pin.gameObject.SetActive(isChoosing, this);
            if (isChoosing)
                _chosen.Add(pin);
        }

        if (!isChoosing) {
            // Pins can end up disappearing while we're orchestrating their
            // state; if this happens, Unity will replace them with a dummy
            // "missing" object, which we must be aware of so our state doesn't
            // get stomped.
            foreach (Pin pin in _chosen) {
                if (pin)
                    pin.gameObject.SetActive(false, this);
            }
            _chosen.Clear();
        }
    }
}
