/*
 * Exposes the injected GameModel to views; Dispose has nothing to release.
 */
using System;
using UnityEngine;
using UniRx;
using Adic;
using AdComm.Command;

namespace AdComm {
    public class ScientistViewModel : IDisposable {

        [Inject] public GameModel Model;

        public void Dispose() {
        }

    }
}
