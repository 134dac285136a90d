using System.Collections.Generic;

namespace HOGFramework {

	// A queue of states where only the head runs: it is set up, updated each frame until it asks for
	// teardown, then torn down and dequeued, and the next state becomes the head.
	public class StateQueue<T> where T : State {

		protected readonly Queue<T> queue = new Queue<T>();

		public void Enqueue(T state) {
			queue.Enqueue(state);
		}

		public T Dequeue() {
			return queue.Dequeue();
		}

		public T Peek() {
			return queue.Peek();
		}

		public bool IsEmpty() {
			return queue.Count == 0;
		}

		public void Clear() {
			queue.Clear();
		}

		public virtual void Update() {
			if (IsEmpty()) {
				return;
			}

			T head = Peek();
			switch (head.Status) {
			case StateStatus.NeedSetup:
				head.Status = StateStatus.Running;
				head.Setup();
				break;
			case StateStatus.Running:
				head.Update();
				break;
			}

			// the head may have been taken out of the queue by its own Setup or Update
			if (head.Status == StateStatus.NeedTeardown && !IsEmpty() && Peek() == head) {
				Dequeue();
				head.Teardown();
			}
		}

	} // class StateQueue

} // namespace HOGFramework
