namespace Cube.Transport.Network {

}
