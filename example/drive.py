# A driver script: every physics step the game calls drive with the car's 72 distances (one per 5
# degrees: 0 to its right, 18 ahead, 36 to its left; 200 when nothing is near) and its forward
# velocity, and takes [steering, torque] back.
def drive(distances, velocity):
    steering = (distances[9] - distances[27]) / 4.0
    print("ahead: %d" % distances[18])
    if distances[18] < 20:
        return [steering, -1]
    return [steering, 0.5]
