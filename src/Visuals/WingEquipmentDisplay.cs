/*
 * Shows wings on other players by mirroring their networked flight state. Sync receives a shoulder
 * item hash and adds or reuses this component. It rebuilds the visual when the wing definition
 * changes and removes the component when no wing matches. Update builds the WingVisualController
 * lazily, then reads a WingNetworkState snapshot each frame. It forwards only changes in state,
 * powered travel, animation, pause and flap command, but sends attitude every frame. For the
 * locally owned player, the component disables itself.
 */
using UnityEngine;
using WingsOfTheForgottenGods.Flight;
using WingsOfTheForgottenGods.Items;
using WingsOfTheForgottenGods.Network;

namespace WingsOfTheForgottenGods.Visuals
{
    internal sealed class WingEquipmentDisplay : MonoBehaviour
    {
        private VisEquipment _equipment;
        private Player _owner;
        private WingVisualController _visual;
        private WingFlightState _state;
        private bool _powered;
        private int _lastCommand;
        private int _lastAnimation;
        private bool _animationPaused;
        private WingDefinition _definition;

        internal static void Sync(VisEquipment equipment,int shoulderHash)
        {
            if(equipment==null)return;
            WingDefinition definition=WingCatalog.FindByItemHash(shoulderHash);
            var display=equipment.GetComponent<WingEquipmentDisplay>();
            if(definition==null){if(display!=null)display.SetEquipped(false);return;}
            if(display==null)display=equipment.gameObject.AddComponent<WingEquipmentDisplay>();
            display._equipment=equipment;
            // Definitions are compared by reference. A different one destroys the old visual so
            // that EnsureVisual builds the new one.
            if(!ReferenceEquals(display._definition,definition)){display.DestroyVisual();display._definition=definition;}
            display.SetEquipped(true);
        }

        private void SetEquipped(bool equipped)
        {
            // Unequipping also removes the component itself.
            if(!equipped){DestroyVisual();Destroy(this);return;}
            EnsureVisual();
        }

        private void Update()
        {
            EnsureVisual();
            if(_visual==null)return;
            _visual.RefreshAnchor();
            if(_owner==null||!WingNetworkState.TryRead(_owner,out var snapshot))return;
            // The previous state is passed along so the visual can pick the transition.
            if(snapshot.State!=_state){var previous=_state;_state=snapshot.State;_visual.SetState(previous,_state,snapshot.WaterLaunch);}
            if(snapshot.Powered!=_powered){_powered=snapshot.Powered;_visual.SetPoweredTravel(_powered);}
            _visual.SetFlightAttitude(snapshot.Pitch,snapshot.Bank,_powered,Time.deltaTime);
            // Zero means no animation. Each new nonzero value is applied once, with the elapsed
            // time since it started, so playback can begin partway through.
            if(snapshot.AnimationValue!=0&&snapshot.AnimationValue!=_lastAnimation)
            {
                _lastAnimation=snapshot.AnimationValue;
                _visual.ApplyNetworkAnimation(snapshot.Animation,WingNetworkState.AnimationElapsedSeconds(snapshot.AnimationStarted));
            }
            if(snapshot.AnimationPaused!=_animationPaused)
            {
                _animationPaused=snapshot.AnimationPaused;
                _visual.ApplyNetworkAnimationPaused(_animationPaused);
            }
            // Flap commands apply only while no animation is set, and only when the value changes,
            // so a repeated value does not flap again.
            if(snapshot.AnimationValue==0&&snapshot.CommandValue!=0&&snapshot.CommandValue!=_lastCommand)
            {
                _lastCommand=snapshot.CommandValue;
                if(snapshot.Command==WingNetworkState.VisualCommand.FlightFlap)_visual.RequestFlightFlap();
                else if(snapshot.Command==WingNetworkState.VisualCommand.LightFlightFlap)_visual.RequestLightFlightFlap();
            }
        }

        private void EnsureVisual()
        {
            if(_visual!=null)return;
            _owner=_equipment!=null?(_equipment.m_playerComponent??_equipment.GetComponentInParent<Player>()):GetComponentInParent<Player>();
            if(_owner==null)return;
            var znv=_owner.GetComponent<ZNetView>();
            // The local owner's wings are handled elsewhere, so Update stops here and _visual
            // stays null.
            if(znv!=null&&znv.IsValid()&&znv.IsOwner()){enabled=false;return;}
            _visual=new WingVisualController();
            // When Create fails, _visual is cleared so the next Update tries again.
            if(_definition==null||!_visual.Create(_owner,_definition)){_visual=null;return;}
            _state=WingFlightState.Grounded;_powered=false;
            // Seeding with the current command keeps a command that already existed from being
            // replayed on the new visual.
            if(WingNetworkState.TryRead(_owner,out var snapshot))_lastCommand=snapshot.CommandValue;
        }

        private void DestroyVisual()
        {
            _visual?.Destroy();_visual=null;_owner=null;
            // Resets all tracking so the next visual starts from grounded defaults.
            _state=WingFlightState.Grounded;_powered=false;_lastCommand=0;_lastAnimation=0;_animationPaused=false;
        }

        private void OnDestroy() { DestroyVisual(); }
    }
}
