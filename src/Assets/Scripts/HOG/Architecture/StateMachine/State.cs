namespace HOGFramework {

	public class State {

		public State() {
			Status = StateStatus.NeedSetup;
		}

		public StateStatus Status { get; set; }

		// Called once, when the state becomes the head of its queue. A state that is done at once sets
		// Status to NeedTeardown here.
		public virtual void Setup() {
		}

		// Called every frame while the state is the running head of its queue.
		public virtual void Update() {
		}

		// Called once, after the state has left its queue.
		public virtual void Teardown() {
		}

	} // class State

} // namespace HOGFramework
